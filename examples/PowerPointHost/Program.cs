// Host example: does PowerPoint's part for the add-in SollaRo (041) with the PowerPoint and VSTO stand-ins: loads it
// through ThisAddIn, opens a presentation, clicks the ribbon's 汉字 button (the add-in asks MateAddin for the tool
// window) and runs a slide show (the add-in tells MateAddin the show began, turned a page and ended). With
// LoginMain running, the messages go to MateAddin through its hub.
using System;
using System.Threading;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;
using SollaRo;

namespace PowerPointHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application { Path = AppDomain.CurrentDomain.BaseDirectory };
            var addIn = new ThisAddIn(app);
            RibbonBase ribbon = addIn.CreateRibbonObjects()[0];
            addIn.ThisAddIn_Startup(app, EventArgs.Empty);
            ribbon.RaiseLoad();
            Console.WriteLine("add-in loaded, ribbon tab: " + ribbon.Tabs[0].Label);

            Presentation presentation = app.Presentations.Add();
            presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            presentation.Slides.Add(2, PpSlideLayout.ppLayoutBlank);

            Console.WriteLine("click 汉字: " + ribbon.PerformClick("btnChn"));

            SlideShowWindow show = presentation.SlideShowSettings.Run();
            show.View.Next();
            Console.WriteLine("slide show at page " + show.View.CurrentShowPosition);
            show.View.Exit();

            // the pipe sends on its own thread
            Thread.Sleep(2000);
            ribbon.RaiseClose();
            addIn.ThisAddIn_Shutdown(app, EventArgs.Empty);
            Console.WriteLine("add-in unloaded");
        }
    }
}
