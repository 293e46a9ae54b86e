using System;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 与 System.Windows.Media.Matrix 内部 _type 字段取值一致的矩阵类型
    /// </summary>
    [Flags]
    internal enum MatrixTypes
    {
        TRANSFORM_IS_IDENTITY = 0,
        TRANSFORM_IS_TRANSLATION = 1,
        TRANSFORM_IS_SCALING = 2,
        TRANSFORM_IS_UNKNOWN = 4
    }
}
