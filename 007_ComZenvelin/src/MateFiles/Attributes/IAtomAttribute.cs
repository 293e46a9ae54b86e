using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes {
    /// <summary>
    /// 基元属性接口
    /// </summary>
    public interface IAtomAttribute {
        #region 属性

        /// <summary>
        /// 获取或设置轮廓线属性
        /// </summary>
        Line Line { get; set; }

        /// <summary>
        /// 获取或设置字体属性
        /// </summary>
        FontAttr FontAttr { get; set; }

        /// <summary>
        /// 获取或设置填充属性
        /// </summary>
        FillBrushes FillBrush { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 克隆属性
        /// </summary>
        /// <returns></returns>
        IAtomAttribute Clone();

        /// <summary>
        /// 获取画刷
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        Brush GetBrush(string basePath = null);

        /// <summary>
        /// 获取画笔
        /// </summary>
        /// <returns></returns>
        Pen GetPen();

        /// <summary>
        /// 获取当前属性转化后的运算矩阵
        /// </summary>
        /// <returns></returns>
        Transform GetTransform();

        /// <summary>
        /// 是否为默认属性
        /// </summary>
        /// <returns></returns>
        bool IsDefault();

        /// <summary>
        /// 覆盖属性
        /// </summary>
        /// <param name="overrideAttr"></param>
        void OverrideAttribute(IAtomAttribute overrideAttr);

        #endregion
    }
}
