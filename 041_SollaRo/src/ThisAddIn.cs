using System;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using SollaRo.Applications;
using SollaRo.Dictionaries;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace SollaRo
{
    /// <summary>
    /// 加载项入口：宿主(PowerPoint/WPS)加载时先取功能区，再调用 ThisAddIn_Startup；卸载时调用 ThisAddIn_Shutdown
    /// </summary>
    public partial class ThisAddIn
    {
        /// <summary>
        /// 管道上PPT的客户端名，登录程序按这个名字把教学黑板的消息转给PPT
        /// </summary>
        private const string PipeClientName = "MicrosoftOrWPS";

        private MateAddinMsgDealHelper mateAddinMsgDealHelper;

        public ThisAddIn(PowerPoint.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        internal PowerPoint.Application Application { get; }

        /// <summary>
        /// 宿主取加载项的功能区
        /// </summary>
        public RibbonBase[] CreateRibbonObjects()
        {
            Globals.Ribbons.MateRibbon = new MateRibbon();
            return new RibbonBase[] { Globals.Ribbons.MateRibbon };
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            //WPF窗口与界面线程调用需要宿主界面线程上的Application
            if (System.Windows.Application.Current == null)
            {
                new App().Start();
            }
            Constants.IsPPT = true;
            GlobalProperty.Instance.PPTExeDirectoryPath = Application.Path;
            PipeInterfaces.Instances().PipeClientName = PipeClientName;
            OfficeApplication.GetInstance().Init(Application);
            DataLayer.Instance.OfficApplication = OfficeApplication.GetInstance();
            mateAddinMsgDealHelper = new MateAddinMsgDealHelper();
            mateAddinMsgDealHelper.Initial();
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            mateAddinMsgDealHelper?.Dispose();
            OfficeApplication.GetInstance().Dispose();
        }
    }

    /// <summary>
    /// 加载项的全局对象
    /// </summary>
    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Factory Factory { get; } = new Factory();

        internal static ThisRibbonCollection Ribbons { get; } = new ThisRibbonCollection();
    }

    internal sealed partial class ThisRibbonCollection
    {
        internal MateRibbon MateRibbon { get; set; }
    }
}
