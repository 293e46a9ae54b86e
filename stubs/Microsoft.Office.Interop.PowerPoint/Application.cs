// Plain stand-in for the PowerPoint application object and the presentation types the suite calls. PowerPoint is a
// host program and is not served: no PowerPoint runs behind these types. Opening a file that is there gives an
// in-memory presentation without slides under that name (the file is not read); a file that isn't there fails with
// PowerPoint's COMException.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Collection
    {
    }

    public interface Slide : _Slide
    {
        Application Application { get; }

        int SlideIndex { get; }

        CustomLayout CustomLayout { get; }

        Shapes Shapes { get; }

        TimeLine TimeLine { get; }

        void Select();
    }

    public interface Presentation
    {
        Slides Slides { get; }

        void Close();

        Application Application { get; }

        string FullName { get; }

        string Name { get; }

        string Path { get; }

        DocumentWindows Windows { get; }

        SlideShowSettings SlideShowSettings { get; }

        /// <summary>
        /// The running show's window; null when the presentation isn't shown.
        /// </summary>
        SlideShowWindow SlideShowWindow { get; }

        void Save();

        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed);
    }

    public class Application
    {
        public Application()
        {
            Presentations = new PresentationsStandIn(this);
        }

        public Presentations Presentations { get; }

        public string Caption { get; set; } = "";

        public void Quit()
        {
        }

        /// <summary>
        /// The folder of the host's program; set by the host.
        /// </summary>
        public string Path { get; set; } = "";

        public string Version { get; set; } = "16.0";

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        /// <summary>
        /// The window shown last; fails as in PowerPoint when no presentation has a window.
        /// </summary>
        public DocumentWindow ActiveWindow
        {
            get => activeWindow ?? throw new COMException("ActiveWindow: there is no currently active document window.");
            internal set => activeWindow = value;
        }

        private DocumentWindow activeWindow;

        public Presentation ActivePresentation => ActiveWindow.Presentation;

        public void Activate()
        {
        }

        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;

        public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;

        public event EApplication_PresentationCloseEventHandler PresentationClose;

        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;

        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;

        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        public event EApplication_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;

        internal void OnPresentationClose(Presentation pres)
        {
            PresentationClose?.Invoke(pres);
            if (activeWindow?.Presentation == pres)
            {
                activeWindow = null;
            }
        }

        internal void OnSlideShowBegin(SlideShowWindow wn) => SlideShowBegin?.Invoke(wn);

        internal void OnSlideShowNextSlide(SlideShowWindow wn) => SlideShowNextSlide?.Invoke(wn);

        internal void OnSlideShowEnd(Presentation pres) => SlideShowEnd?.Invoke(pres);

        internal void OnWindowBeforeDoubleClick(Selection sel, ref bool cancel) => WindowBeforeDoubleClick?.Invoke(sel, ref cancel);

        private class PresentationsStandIn : Presentations
        {
            private readonly Application application;
            private int count;

            public PresentationsStandIn(Application application)
            {
                this.application = application;
            }

            /// <summary>
            /// A new, unsaved presentation with one window, which becomes the active one.
            /// </summary>
            public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
            {
                var pres = new PresentationStandIn(application, "Presentation" + (++count));
                pres.Windows[1].Activate();
                application.AfterNewPresentation?.Invoke(pres);
                return pres;
            }

            /// <summary>
            /// The opened presentation's window becomes the active one, then AfterPresentationOpen.
            /// </summary>
            public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
            {
                if (!System.IO.File.Exists(FileName))
                {
                    throw new COMException("PowerPoint can't open the file: " + FileName);
                }
                var pres = new PresentationStandIn(application, FileName);
                pres.Windows[1].Activate();
                application.AfterPresentationOpen?.Invoke(pres);
                return pres;
            }
        }
    }
}
