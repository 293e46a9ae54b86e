using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Pages.Events;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using RG.WPF.SolidGeometry;
using log4net;
using RG.WPF.PlainGeometry;
using Com.Zenvelin.Login;

namespace Com.Zenvelin.WhiteBoard.UIControls {
    /// <summary>类型菜单</summary>
    public enum GeometryMenuType{
        /// <summary>窗体</summary>
        Window,
        /// <summary>弹出窗体</summary>
        Popup
    }
}
