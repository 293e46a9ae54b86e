using System.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Features;
using log4net;
using Com.Zenvelin.Login;

namespace Com.Zenvelin.WhiteBoard.Tools {
    /// <summary>
    /// 套索工具类型
    /// </summary>
    public enum LassoToolMode {
        /// <summary>
        /// 圆锥体
        /// </summary>
        Cone,
        /// <summary>
        /// 圆锥体的展开图
        /// </summary>
        ConeUnfold,
        /// <summary>
        /// 立方体
        /// </summary>
        Cube,
        /// <summary>
        /// 立方体的勾画图
        /// </summary>
        CubeUnfold,
        /// <summary>
        /// 圆柱体
        /// </summary>
        Cylinder,
        /// <summary>
        /// 圆柱体的展开图
        /// </summary>
        CylinderUnfold,
        /// <summary>
        /// 汉字卡片
        /// </summary>
        HanziCard,
        /// <summary>
        /// 词典模式
        /// </summary>
        ECDict,
        /// <summary>
        /// 句子注释
        /// </summary>
        Sentence,
        /// <summary>
        /// 加载模式
        /// </summary>
        Loading,
        /// <summary>
        /// 卡片
        /// </summary>
        PoetryCard,
        /// <summary>
        /// 默认
        /// </summary>
        Default
    }

    /// <summary>
    /// 套索编辑模式
    /// </summary>
    public enum LassoEditMode {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 编辑中
        /// </summary>
        Editing,
        /// <summary>
        /// 加载
        /// </summary>
        Loading,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 失败
        /// </summary>
        Fail,
        /// <summary>
        /// 网络错误，请求失败
        /// </summary>
        NetError
    }
}
