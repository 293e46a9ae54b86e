// Plain stand-in for the PowerPoint objects the add-in 041 drives: presentations made with Presentations.Add, their
// windows, slides, shapes and tags, and the slide show. No PowerPoint runs behind them: they keep in memory what is
// set on them and draw, render and save nothing (Save and SaveAs only take the new name, Export writes no file). A
// show is run, turned and ended through SlideShowSettings.Run and the SlideShowView, which raise the application's
// events as PowerPoint does; window handles are 0 unless a host sets them. DocumentWindow.DoubleClick stands for the
// user double-clicking a shape (WindowBeforeDoubleClick).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

#pragma warning disable 1591

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsDefault = 11,
        ppSaveAsPNG = 18,
        ppSaveAsOpenXMLPresentation = 24
    }

    public enum PpSlideLayout
    {
        ppLayoutTitle = 1,
        ppLayoutText = 2,
        ppLayoutBlank = 12
    }

    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3
    }

    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);

    public delegate void EApplication_AfterNewPresentationEventHandler(Presentation Pres);

    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);

    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);

    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);

    public delegate void EApplication_WindowBeforeDoubleClickEventHandler(Selection Sel, ref bool Cancel);

    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    internal class PresentationStandIn : Presentation
    {
        public PresentationStandIn(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            Slides = new SlidesStandIn(this);
            Windows = new DocumentWindows(new DocumentWindow(this));
            SlideShowSettings = new SlideShowSettings(this);
        }

        public Application Application { get; }

        public string FullName { get; private set; }

        public string Name => System.IO.Path.GetFileName(FullName);

        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";

        public Slides Slides { get; }

        internal CustomLayout Layout { get; } = new CustomLayout();

        public DocumentWindows Windows { get; }

        public SlideShowSettings SlideShowSettings { get; }

        public SlideShowWindow SlideShowWindow { get; internal set; }

        public void Save()
        {
        }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
        {
            FullName = FileName;
        }

        public void Close()
        {
            Application.OnPresentationClose(this);
        }
    }

    internal class SlidesStandIn : Slides, IEnumerable
    {
        private readonly PresentationStandIn presentation;
        internal readonly List<SlideStandIn> List = new List<SlideStandIn>();

        public SlidesStandIn(PresentationStandIn presentation)
        {
            this.presentation = presentation;
        }

        public int Count => List.Count;

        public Slide this[object Index] => List[Convert.ToInt32(Index) - 1];

        public Slide Add(int Index, PpSlideLayout Layout)
        {
            var slide = new SlideStandIn(presentation);
            List.Insert(Index - 1, slide);
            return slide;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    internal class SlideStandIn : Slide
    {
        private readonly PresentationStandIn presentation;

        public SlideStandIn(PresentationStandIn presentation)
        {
            this.presentation = presentation;
            Shapes = new Shapes(this);
        }

        public Application Application => presentation.Application;

        public int SlideIndex => ((SlidesStandIn)presentation.Slides).List.IndexOf(this) + 1;

        public CustomLayout CustomLayout => presentation.Layout;

        public Shapes Shapes { get; }

        public TimeLine TimeLine { get; } = new TimeLine();

        /// <summary>
        /// Shows the slide in the presentation's window.
        /// </summary>
        public void Select()
        {
            presentation.Windows[1].View.Slide = this;
        }

        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
        }
    }

    /// <summary>
    /// Slide size in points; 960 x 540 (16:9) unless set.
    /// </summary>
    public class CustomLayout
    {
        public float Width { get; set; } = 960;

        public float Height { get; set; } = 540;
    }

    public class Shapes : IEnumerable<Shape>
    {
        private readonly Slide slide;
        internal readonly List<Shape> List = new List<Shape>();

        internal Shapes(Slide slide)
        {
            this.slide = slide;
        }

        public int Count => List.Count;

        public Shape this[int Index] => List[Index - 1];

        /// <summary>
        /// As PowerPoint, a file that isn't there fails.
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            if (!System.IO.File.Exists(FileName))
            {
                throw new COMException("The specified file wasn't found: " + FileName);
            }
            return Add(Left, Top, Width, Height);
        }

        /// <summary>
        /// No control stands behind the object: OLEFormat.Object is null.
        /// </summary>
        public Shape AddOLEObject(float Left = 0, float Top = 0, float Width = -1, float Height = -1, string ClassName = "", string FileName = "", MsoTriState DisplayAsIcon = MsoTriState.msoFalse, string IconFileName = "", int IconIndex = 0, string IconLabel = "", MsoTriState Link = MsoTriState.msoFalse)
        {
            return Add(Left, Top, Width, Height);
        }

        private Shape Add(float left, float top, float width, float height)
        {
            var shape = new Shape(this) { Name = "Picture " + (List.Count + 1), Left = left, Top = top, Width = width, Height = height };
            List.Add(shape);
            return shape;
        }

        internal object Parent => slide;

        public IEnumerator<Shape> GetEnumerator() => List.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Shape
    {
        private readonly Shapes shapes;

        internal Shape(Shapes shapes)
        {
            this.shapes = shapes;
        }

        public string Name { get; set; }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public MsoTriState LockAspectRatio { get; set; }

        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public Tags Tags { get; } = new Tags();

        public OLEFormat OLEFormat { get; } = new OLEFormat();

        /// <summary>
        /// The slide the shape is on.
        /// </summary>
        public object Parent => shapes.Parent;

        /// <summary>
        /// 1 is the back; the front is the slide's shape count.
        /// </summary>
        public int ZOrderPosition => shapes.List.IndexOf(this) + 1;

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            if (ZOrderCmd == MsoZOrderCmd.msoBringToFront || ZOrderCmd == MsoZOrderCmd.msoSendToBack)
            {
                shapes.List.Remove(this);
                shapes.List.Insert(ZOrderCmd == MsoZOrderCmd.msoBringToFront ? shapes.List.Count : 0, this);
            }
        }

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
        }

        public void Delete()
        {
            shapes.List.Remove(this);
        }
    }

    public class OLEFormat
    {
        public object Object { get; internal set; }
    }

    /// <summary>
    /// A name that isn't there reads as "", as in PowerPoint; names are case-insensitive.
    /// </summary>
    public class Tags
    {
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int Count => tags.Count;

        public string this[string Name] => tags.TryGetValue(Name, out string value) ? value : "";

        public void Add(string Name, string Value)
        {
            tags[Name] = Value;
        }
    }

    public class TimeLine
    {
        public Sequence MainSequence { get; } = new Sequence();
    }

    /// <summary>
    /// A slide's animations; the stand-in's slides have none.
    /// </summary>
    public class Sequence : IEnumerable
    {
        internal readonly List<Effect> List = new List<Effect>();

        public int Count => List.Count;

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class Effect
    {
        public string DisplayName { get; set; }

        public void Delete()
        {
        }
    }

    public class DocumentWindows : IEnumerable
    {
        private readonly List<DocumentWindow> list;

        internal DocumentWindows(params DocumentWindow[] windows)
        {
            list = windows.ToList();
        }

        public int Count => list.Count;

        public DocumentWindow this[int Index] => list[Index - 1];

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class DocumentWindow
    {
        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
        }

        public Presentation Presentation { get; }

        public int HWND { get; set; }

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        public View View { get; } = new View();

        public Selection Selection { get; } = new Selection();

        public void Activate()
        {
            Presentation.Application.ActiveWindow = this;
        }

        /// <summary>
        /// The user double-clicks the shape: it becomes the selection, then WindowBeforeDoubleClick; true when a handler
        /// cancelled PowerPoint's own action.
        /// </summary>
        public bool DoubleClick(Shape shape)
        {
            Selection.Shapes = new ShapeRange(shape);
            bool cancel = false;
            Presentation.Application.OnWindowBeforeDoubleClick(Selection, ref cancel);
            return cancel;
        }
    }

    public class View
    {
        /// <summary>
        /// The slide shown for editing, null before any.
        /// </summary>
        public object Slide { get; internal set; }
    }

    public class Selection
    {
        internal ShapeRange Shapes;

        public PpSelectionType Type => Shapes == null ? PpSelectionType.ppSelectionNone : PpSelectionType.ppSelectionShapes;

        /// <summary>
        /// Fails as in PowerPoint when no shape is selected.
        /// </summary>
        public ShapeRange ShapeRange => Shapes ?? throw new COMException("Nothing appropriate is currently selected.");

        public void Unselect()
        {
            Shapes = null;
        }
    }

    public class ShapeRange
    {
        private readonly List<Shape> list;

        internal ShapeRange(params Shape[] shapes)
        {
            list = shapes.ToList();
        }

        public int Count => list.Count;

        public Shape this[object Index] => list[Convert.ToInt32(Index) - 1];
    }

    public class SlideShowSettings
    {
        private readonly PresentationStandIn presentation;

        internal SlideShowSettings(PresentationStandIn presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// Starts the show at slide 1: SlideShowBegin, then SlideShowNextSlide for the first slide.
        /// </summary>
        public SlideShowWindow Run()
        {
            var window = new SlideShowWindow(presentation);
            presentation.SlideShowWindow = window;
            presentation.Application.OnSlideShowBegin(window);
            window.View.GotoSlide(1);
            return window;
        }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(PresentationStandIn presentation)
        {
            Presentation = presentation;
            View = new SlideShowView(this, presentation);
        }

        public Presentation Presentation { get; }

        public SlideShowView View { get; }

        public int HWND { get; set; }

        public void Activate()
        {
        }
    }

    /// <summary>
    /// Next and Previous stop at the first and last slide; each page turn raises SlideShowNextSlide, Exit raises
    /// SlideShowEnd.
    /// </summary>
    public class SlideShowView
    {
        private readonly SlideShowWindow window;
        private readonly PresentationStandIn presentation;

        internal SlideShowView(SlideShowWindow window, PresentationStandIn presentation)
        {
            this.window = window;
            this.presentation = presentation;
        }

        public int CurrentShowPosition { get; private set; }

        public Slide Slide => CurrentShowPosition > 0 ? presentation.Slides[CurrentShowPosition] : null;

        public void Next()
        {
            if (CurrentShowPosition < presentation.Slides.Count)
            {
                GotoSlide(CurrentShowPosition + 1);
            }
        }

        public void Previous()
        {
            if (CurrentShowPosition > 1)
            {
                GotoSlide(CurrentShowPosition - 1);
            }
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            if (Index >= 1 && Index <= presentation.Slides.Count)
            {
                CurrentShowPosition = Index;
                presentation.Application.OnSlideShowNextSlide(window);
            }
        }

        public void Exit()
        {
            presentation.SlideShowWindow = null;
            presentation.Application.OnSlideShowEnd(presentation);
        }
    }
}
