/*
 * Turns a freehand loop drawn over the whiteboard into an OCR request and a popup of follow-up
 * actions. Mouse down, move and up build a closed PathGeometry plus a parallel point list. Once a
 * large enough loop is released, CircleRecognition captures that screen area with the loop and the
 * visible strokes, uploads them on a pool thread, and DealReault picks a LassoToolMode from the
 * result type. Popup commands then search the web, read aloud, or insert character, poetry,
 * dictionary or 3D solid items before switching to the pointer tool. Start must run first, since
 * it sets the lasso control and canvas the handlers use.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Pen = System.Windows.Media.Pen;
using Brushes = System.Windows.Media.Brushes;
using Application = System.Windows.Application;

using RG.WPF.Toolkit.Actions;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using log4net;
using System.Threading.Tasks;
using Com.Zenvelin.AiApi.Model;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.WhiteBoard.Utils;
using System.Threading;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.English.Model;
using RG.WPF.English.BLL;
using RG.WPF.English.Controls;
using RG.WPF.Poetry.Controls;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RG.WPF.Chinese.BLL;
using System.Speech.Synthesis;
using Zenvelin.Internal.Ink;
using System.Windows.Ink;

using SreenPoint = System.Drawing.Point;
using ScreenForm = System.Windows.Forms.Screen;

namespace Com.Zenvelin.WhiteBoard.Tools {
    public class LassoTool : NotifyObject, IDrawTool {
        private bool poetryListPopupIsOpen = false;
        /// <summary>
        /// Set true when the background search task ends, whether it succeeded or failed. MouseDown
        /// reads it to decide between returning to this tool and releasing the kept loop. Start
        /// clears it after using it, and it raises no change notification.
        /// </summary>
        private bool isKeep;
        /// <summary>
        /// Replaced on every first press so that an OCR request started for an earlier loop is
        /// cancelled. That request's result is then never applied to the new loop.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private Visibility visibility;
        private Visibility recognitionVisibility;
        private Visibility showLassoMenu;
        private string text;
        private LassoToolMode mode;
        private string highlightText;
        private double textBlockMaxWidth;
        private int speekProgressValue;
        private int speekProgressMaximum;
        private bool isAudioPause;
        /// <summary>
        /// Set by the progress handler when the last character has been spoken. It stops the
        /// IsAudioPause setter from calling Pause on a reading that has already finished, and that
        /// setter clears it again.
        /// </summary>
        private bool isReadCompleted;
        private Visibility speekProgressVisibility;
        private Visibility soundLoadingVisibility;
        private Visibility readButtonVisibility;
        private Thickness readBottonBorderThickness;
        private CornerRadius readButtonCornerRadius;
        /// <summary>
        /// Holds the latest OCR response. CircleRecognition sets it to null before each upload, so
        /// DealReault and the ECDict insert see null while a request is pending or after one
        /// failed.
        /// </summary>
        private BaseContent<OcrContent> content;
        /// <summary>
        /// The loop as drawn, in lasso-control coordinates. Its bounds feed Center, the snapshot
        /// rectangle and the popup text widths.
        /// </summary>
        private PathGeometry geometry;
        /// <summary>
        /// Rebuilt on mouse up from the separate point list. Those points have been passed through
        /// the canvas's PointFromScreen, so this geometry is in different coordinates from
        /// geometry.
        /// </summary>
        private PathGeometry actualGeometry;
        /// <summary>
        /// True from the press that starts a loop until mouse up. While it is set, MouseDown
        /// returns false, so a second press cannot restart a loop that is still being drawn.
        /// </summary>
        private bool canMouseMove;
        /// <summary>
        /// Makes the finishing work in MouseUp run once per loop. A second mouse up without a new
        /// press does nothing.
        /// </summary>
        private bool canMouseUp;
        private Pen pen;
        private SpeechSynthesizer speech;
        /// <summary>
        /// Set only by a web search. Stop then keeps the loop visible and hides just the menu; Stop
        /// and Clear reset it.
        /// </summary>
        private bool keep;
        private LassoEditMode lassoEditMode;
        /// <summary>
        /// The canvas's lasso control, assigned in Start. It is used for mouse capture, coordinate
        /// conversion and the OwnerCanvas and ParentWindow lookups, so those need Start to have
        /// run.
        /// </summary>
        private LassoControl current;

        /// <summary>
        /// Rectangle that MouseDown hit-tests against. It copies the loop bounds only while the
        /// geometry has content and a canvas is known. Once the geometry is cleared, the last
        /// copied rectangle is returned unchanged.
        /// </summary>
        public Rect Center {
            get {
                if (center.IsEmpty) {
                    center = new Rect();
                }

                if (!Geometry.IsEmpty() && OwnerCanvas != null) {
                    center.X = bound.X;
                    center.Y = bound.Y;
                    center.Width = bound.Width;
                    center.Height = bound.Height;
                }
                return center;
            }
        }

        public Visibility LassoVisibility {
            get {
                return visibility;
            }
            set {
                visibility = value;
                // Collapsing the lasso also hides the recognition panel and the menu, so callers
                // that release the loop need only set this one property.
                if (value == Visibility.Collapsed) {
                    RecognitionVisibility = Visibility.Collapsed;
                    ShowLassoMenu = Visibility.Hidden;
                }
                RaisePropertyChanged("LassoVisibility");
            }
        }

        public string Text {
            get {
                return text;
            }
            set {
                text = value;
                RaisePropertyChanged("Text");
                // Center is notified with Text, so bindings that depend on it are read again
                // whenever a new message or result is shown.
                RaisePropertyChanged("Center");
            }
        }

        public PathGeometry Geometry {
            get {
                return geometry;
            }
            set {
                geometry = value;
                this.RaisePropertyChanged("Geometry");
            }
        }

        public PathGeometry ActualGeometry {
            get {
                // Created on first read so MouseUp can call Clear and add figures without a null
                // check.
                if (actualGeometry == null) {
                    actualGeometry = new PathGeometry();
                }
                return actualGeometry;
            }
            set {
                actualGeometry = value;
                this.RaisePropertyChanged("Geometry");
            }
        }

        public Visibility RecognitionVisibility {
            get {
                return recognitionVisibility;
            }
            set {
                recognitionVisibility = value;
                RaisePropertyChanged("RecognitionVisibility");
            }
        }

        public Visibility ShowLassoMenu {
            get {
                return showLassoMenu;
            }
            set {
                showLassoMenu = value;
                RaisePropertyChanged("ShowLassoMenu");
            }
        }

        public LassoToolMode LassoMode {
            get {
                return mode;
            }
            set {
                mode = value;
                RaisePropertyChanged("LassoMode");
            }
        }
        public bool PoetryListPopupIsOpen {
            get {
                return poetryListPopupIsOpen;
            }
            set {
                poetryListPopupIsOpen = value;
                // Opening the list scrolls it back to the top. This needs current to be set by
                // Start; closing the list never touches current.
                if (value) {
                    current.PoetryListScrollViewer?.ScrollToHome();
                }

                RaisePropertyChanged("PoetryListPopupIsOpen");
            }
        }
        public ObservableCollection<LassoPoetry> Poetryinfolist {
            get {
                return poetryinfolist;
            }
            set {
                poetryinfolist = value;

                // PoetryinfoCount is computed from this collection, so its notification is raised
                // with the collection's own.
                RaisePropertyChanged("PoetryinfoCount");
                RaisePropertyChanged("Poetryinfolist");
            }
        }

        public int PoetryinfoCount {
            get {
                // A null list counts as zero. This value is what FindPoetryList returns and what
                // the poetry command uses to choose between opening the list and inserting
                // directly.
                poetryinfocount = Poetryinfolist == null ? 0 : Poetryinfolist.Count;
                return poetryinfocount;
            }
        }
        public string HighlightText {
            get {
                return highlightText;
            }
            set {
                highlightText = value;
                RaisePropertyChanged("HighlightText");
            }
        }

        public double TextBlockMaxWidth {
            get {
                return textBlockMaxWidth;
            }
            set {
                textBlockMaxWidth = value;
                RaisePropertyChanged("TextBlockMaxWidth");
            }
        }
        /// <summary>
        /// 语音播报当前进度
        /// </summary>
        public int SpeekProgressValue {
            get {
                return speekProgressValue;
            }
            set {
                speekProgressValue = value;
                RaisePropertyChanged("SpeekProgressValue");
            }
        }
        /// <summary>
        /// 语音播报进度条数
        /// </summary>
        public int SpeekProgressMaximum {
            get {
                return speekProgressMaximum;
            }
            set {
                speekProgressMaximum = value;
                RaisePropertyChanged("SpeekProgressMaximum");
            }
        }
        /// <summary>
        /// 播放暂停
        /// </summary>
        public bool IsAudioPause {
            get {
                return isAudioPause;
            }
            // True pauses only while the synthesizer is speaking a reading that is not yet
            // complete. False resumes a paused reading; from Ready or Speaking it starts reading
            // Text from the beginning. When the progress handler sets this to true at the end of a
            // reading, isReadCompleted skips the Pause call and is cleared here.
            set {
                isAudioPause = value;
                if (speech != null) {
                    if (value) {
                        if (speech.State == SynthesizerState.Speaking && !isReadCompleted) {
                            speech.Pause();
                        }
                    } else {
                        if (speech.State == SynthesizerState.Paused) {
                            speech.Resume();
                        } else if (speech.State == SynthesizerState.Ready || speech.State == SynthesizerState.Speaking) {
                            speech.SpeakAsync(text);
                        }
                    }
                }
                if (isReadCompleted) {
                    isReadCompleted = false;
                }
                RaisePropertyChanged("IsAudioPause");
            }
        }

        public Visibility SpeekProgressVisibility {
            get {
                return speekProgressVisibility;
            }
            set {
                speekProgressVisibility = value;
                RaisePropertyChanged("SpeekProgressVisibility");
            }
        }

        public Visibility SoundLoadingVisibility {
            get {
                return soundLoadingVisibility;
            }
            set {
                // The read button and the loading indicator take turns: Visible hides the button,
                // and Hidden or Collapsed shows it.
                if (value == Visibility.Visible) {
                    ReadButtonVisibility = Visibility.Collapsed;
                } else {
                    ReadButtonVisibility = Visibility.Visible;
                }
                soundLoadingVisibility = value;
                RaisePropertyChanged("SoundLoadingVisibility");
            }
        }

        public Visibility ReadButtonVisibility {
            get {
                return readButtonVisibility;
            }
            set {
                readButtonVisibility = value;
                RaisePropertyChanged("ReadButtonVisibility");
            }
        }

        public Thickness ReadBottonBorderThickness {
            get {
                return readBottonBorderThickness;
            }
            set {
                readBottonBorderThickness = value;
                RaisePropertyChanged("ReadBottonBorderThickness");
            }
        }

        public CornerRadius ReadButtonCornerRadius {
            get {
                return readButtonCornerRadius;
            }
            set {
                readButtonCornerRadius = value;
                RaisePropertyChanged("ReadButtonCornerRadius");
            }
        }

        public LassoEditMode LassoEditMode {
            get {
                return lassoEditMode;
            }
            set {
                lassoEditMode = value;
                RaisePropertyChanged("LassoEditMode");
            }
        }

        /// <summary>
        /// Plain flag with no notification, because only MouseDown, Start and the search task read
        /// or write it.
        /// </summary>
        public bool IsKeep {
            get {
                return isKeep;
            }
            set {
                isKeep = value;
            }
        }
        #region Render

        public double RenderWidth {
            get {
                return renderWidth;
            }
            set {
                renderWidth = value;
                RaisePropertyChanged("RenderWidth");
            }
        }
        public double RenderHeight {
            get {
                return renderHeight;
            }
            set {
                renderHeight = value;
                RaisePropertyChanged("RenderHeight");
            }
        }

        #endregion

        /// <summary>
        /// 真实外包框
        /// </summary>
        private Rect actualBound {
            // Bounds of the geometry rebuilt from the point list on mouse up; it throws if
            // actualGeometry is still null.
            get {
                return actualGeometry.Bounds;
            }
        }

        /// <summary>
        /// 渲染外包框
        /// </summary>
        private Rect bound {
            // Bounds of the drawn loop. CircleRecognition and DealReault size the snapshot and
            // popup text from it.
            get {
                return geometry.Bounds;
            }
        }

        private string Url {
            get {
                // Only the first 38 characters of Text are URL-encoded into the search address. A
                // 50-character result is cut to 38 before encoding.
                return "http://www.baidu.com/s?wd=" + HttpUtility.UrlEncode(GetLimitText(38));
            }
        }

        double renderWidth = 1920;
        double renderHeight = 1080;

        string englishDictJson = string.Empty;
        private Rect center = Rect.Empty;
        private ILog log = LogManager.GetLogger("LassoTool");
        /// <summary>
        /// Margin in screen pixels added on every side of the OCR snapshot. With a 200 by 100 loop
        /// and a combined scale of 1.5, the capture is 400 by 250 pixels, starting 50 pixels above
        /// and to the left of the loop.
        /// </summary>
        private int outwardSize = 50;
        /// <summary>
        /// Loop points collected next to the geometry, each passed through the canvas's
        /// PointFromScreen. MouseUp turns them into ActualGeometry and then empties the list.
        /// </summary>
        private List<Point> points = new List<Point>();

        public LassoTool() {
            this.tokenSource = new CancellationTokenSource();
            pen = new Pen() {
                Thickness = 10,
                Brush = Brushes.Black,
            };
            // Starts in sentence mode with every panel hidden, an empty loop and the editing
            // state, which is the state FirstMouseDown also returns to.
            LassoMode = LassoToolMode.Sentence;
            LassoVisibility = Visibility.Collapsed;
            RecognitionVisibility = Visibility.Collapsed;
            ShowLassoMenu = Visibility.Hidden;
            Geometry = new PathGeometry();
            SpeekProgressVisibility = Visibility.Collapsed;
            LassoEditMode = LassoEditMode.Editing;
        }

        /// <summary>
        /// Returns Text unchanged when it is no longer than length, otherwise its first length
        /// characters. Text must not be null.
        /// </summary>
        private string GetLimitText(int length) {
            string searchWord = Text;
            if (Text.Length > length) {
                searchWord = searchWord.Substring(0, length);
            }
            return searchWord;
        }

        private void SearchFromBaidu() {
            // keep is set before switching tools, so a Stop that runs during the switch leaves the
            // loop on screen and hides only the menu.
            keep = true;
            OwnerCanvas.SetActiveTool("pointer");
            OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
            // The page is opened on a pool thread, so the UI is not blocked. IsKeep is set in
            // finally so that a later press inside the loop returns to the lasso even if opening
            // failed.
            Task.Run(() => {
                try {
                    NetWorkUtil.OpenUrlAndSetForeground(Url);                    
                } catch (Exception ex) {
                    log.Error(ex.StackTrace);
                } finally {
                    IsKeep = true;
                }
            });
            // The usage event is sent at once, without waiting for the browser task.
            GernerMethod.SendDotModel(DotOperaType.Search, "Lasso");
        }

        #region 插入类库工具
        private async Task InsertClassTools() {
            // Sentence mode and any other unlisted mode fall through and insert nothing.
            switch (LassoMode) {
                case LassoToolMode.HanziCard:
                case LassoToolMode.PoetryCard:
                    // Only warms the character database in the background. The card is built from
                    // the CJK characters that GetChinese keeps from Text.
                    GetChineseInfo();//写入到数据库
                    GernerMethod.SendDotModel(DotOperaType.ChinaDict, "Lasso");
                    this.OwnerCanvas?.AddHanziTool(GetChinese(Text));
                    this.OwnerCanvas?.SetActiveTool("pointer");
                    OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    break;
                case LassoToolMode.ECDict:
                    // Needs a finished OCR response, because the lookup word comes from the raw
                    // result rather than from the displayed Text.
                    if (content == null || content.Content == null)
                        return;
                    GernerMethod.SendDotModel(DotOperaType.SingleEn, "Lasso");

                    BLLECDict bllecdict = new BLLECDict("data source=" + Constants.ECDictDbFile + ";version=3;");
                    ECDict ecdict = await bllecdict.FindValue<string>("Word", content.Content.Result.Trim());
                    await Task.Run(async () => {
                        if (ecdict == null) {
                            ecdict = new ECDict { Word = Text };
                        }
                        // Phrase lookup is called with 0 and 20. Synonym entries are fetched only
                        // when the entry lists at least one synonym.
                        ecdict.Phrase = new System.Collections.ObjectModel.ObservableCollection<ECDict>(await bllecdict.FindPhraseLikeWord(this.content.Content.Result, 0, 20));
                        if (ecdict.Synonym.Count > 0) {
                            ecdict.Synonyms = new System.Collections.ObjectModel.ObservableCollection<ECDict>(await bllecdict.FindAllByWords(ecdict.Synonym));
                        }
                    });
                    WordControl wordControl = new WordControl();
                    wordControl.SetECDictData(ecdict, ECDictControl.ECDictMode.OnlyCard);
                    this.OwnerCanvas?.AddECDict(wordControl);
                    this.OwnerCanvas?.SetActiveTool("pointer");
                    OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    break;
            }
        }

        /// <summary>
        /// 写入查字库
        /// </summary>
        private void GetChineseInfo() {
            // Runs FindInfoByCharacter once per character of Text on a pool thread and keeps none
            // of the results. Errors are logged, and the caller is not told.
            Task.Run(() => {
                try {
                    var character = BLLChineseCharacter.Instance;
                    string chinese = Text;
                    for (int i = 0; i < chinese.Length; i++) {
                        character.FindInfoByCharacter(chinese[i].ToString());
                    }
                } catch (Exception ex) {
                    log.Error(ex.StackTrace);
                }
            });
        }

        private void Speech_SpeakProgress(object sender, SpeakProgressEventArgs e) {
            HighlightText = e.Text;
            // Progress is the end position of the word being spoken. For Text "你好" read as one
            // word at position 0 with count 2, this gives 2, which equals the maximum of 2 set by
            // SpeekClick.
            SpeekProgressValue = e.CharacterPosition + e.CharacterCount;
            if ((e.CharacterPosition + e.CharacterCount) == this.speekProgressMaximum) {
                // At the end of the text, the bar is reset and the state is switched to paused, so
                // the play control returns to its start state. A loading indicator that is still
                // showing is hidden.
                SpeekProgressValue = 0;
                isReadCompleted = true;
                IsAudioPause = true;
                if (this.SoundLoadingVisibility == Visibility.Visible) {
                    this.SoundLoadingVisibility = Visibility.Collapsed;
                }
            }
        }

        private void Speech_SpeakCompleted(object sender, SpeakCompletedEventArgs e) {
            // Clears the highlight when a reading ends, including one ended by
            // SpeakAsyncCancelAll.
            HighlightText = "";
        }

        private void PauseSpeek() {
            if (speech == null) {
                return;
            }
            // A paused synthesizer is resumed before the queue is cancelled, so it is no longer in
            // Paused state. The IsAudioPause false that follows in SpeekClick then starts a new
            // reading instead of resuming the old one.
            if (speech.State == SynthesizerState.Paused) {
                speech.Resume();
            }
            speech.SpeakAsyncCancelAll();
        }

        private void FirstMouseDown() {
            Console.WriteLine("lasso FirstMouseDown");
            log.Debug("lasso first mouse down");
            // A token from a CancellationTokenSource can always be cancelled, so every first press
            // cancels the pending OCR request and swaps in a fresh source.
            if (tokenSource.Token.CanBeCanceled) {
                tokenSource.Cancel(true);
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }
            // Capturing the mouse on the lasso control keeps move and up events coming to it while
            // the loop is drawn outside its current shape.
            Mouse.Capture(current);
            PoetryListPopupIsOpen = false;
            Text = "识别中...";
            LassoEditMode = LassoEditMode.Editing;
            HighlightText = "";
            RecognitionVisibility = Visibility.Collapsed;
            SpeekProgressVisibility = Visibility.Collapsed;
            ShowLassoMenu = Visibility.Hidden;
            SoundLoadingVisibility = Visibility.Collapsed;
            LassoVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps only the characters in the range 一 to 龥 (U+4E00 to U+9FA5), one character at a
        /// time. "A中b文" gives "中文". If nothing matches, the result is null, not an empty string.
        /// </summary>
        public string GetChinese(string s) {
            string chinese = null;
            for (int i = 0; i < s.Length; i++) {
                Regex regex = new Regex("^[一-龥]$");
                if (regex.IsMatch(s[i].ToString())) {
                    chinese += s[i].ToString();
                }
            }
            return chinese;
        }

        #endregion 插入类库工具

        #region ICommand 
        private SimpleCommand<RoutedEventArgs> searchClick;
        public SimpleCommand<RoutedEventArgs> SearchClick {
            get {
                if (searchClick == null) {
                    searchClick = new SimpleCommand<RoutedEventArgs>(e => {
                        // The routed event is marked handled so that the click does not also reach
                        // the canvas under the popup.
                        e.Handled = true;
                        this.SearchFromBaidu();
                    });
                }
                return searchClick;
            }
        }
        private ICommand speekClick;
        public ICommand SpeekClick {
            get {
                if (speekClick == null) {
                    speekClick = new SimpleCommand(null, p => {
                        // Any reading in progress is stopped first. Sentence mode then shows the
                        // loading indicator, while the card modes show the progress bar.
                        PauseSpeek();
                        switch (this.LassoMode) {
                            case LassoToolMode.Sentence:
                                SoundLoadingVisibility = Visibility.Visible;
                                break;
                            case LassoToolMode.HanziCard:
                            case LassoToolMode.PoetryCard:
                                SpeekProgressVisibility = Visibility.Visible;
                                break;
                        }
                        IsAudioPause = false;
                        // Text length is the end value that Speech_SpeakProgress compares against
                        // to detect that the reading is complete.
                        SpeekProgressMaximum = text.Length;
                    });
                }
                return speekClick;
            }
        }

        private SimpleCommand<RoutedEventArgs> insertClassTool;
        public SimpleCommand<RoutedEventArgs> InsertClassTool {
            get {
                if (insertClassTool == null) {
                    insertClassTool = new SimpleCommand<RoutedEventArgs>(e => {
                        e.Handled = true;
                        // The insert work is queued back onto the canvas's dispatcher. The mouse
                        // stays captured by the lasso until the awaited dictionary lookup
                        // finishes, and it is released in finally even when the insert throws.
                        Task.Run(()=> {
                            OwnerCanvas.Dispatcher.BeginInvoke(new Action(async () => {
                                try {
                                    Mouse.Capture(current);
                                    await InsertClassTools();
                                    
                                } catch (Exception ex) {
                                    LogUtil.Log.Error(ex);
                                } finally {
                                    Mouse.Capture(null);
                                }                           
                            }));
                        });
                    });
                }
                return insertClassTool;
            }
        }

        private ObservableCollection<LassoPoetry> poetryinfolist;
        private int poetryinfocount;
        private SimpleCommand<LassoPoetry> insertPoetryClassTool;
        public SimpleCommand<LassoPoetry> InsertPoetryClassTool {
            get {
                if (insertPoetryClassTool == null) {
                    insertPoetryClassTool = new SimpleCommand<LassoPoetry>(e => {
                        Task.Run(() => {
                            OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                                try {
                                    Mouse.Capture(current);
                                    // A click with no item while several matches exist toggles the
                                    // popup list. Otherwise the given item, or the only one, is
                                    // inserted.
                                    if (PoetryinfoCount > 1 && e == null) {
                                        PoetryListPopupIsOpen = !PoetryListPopupIsOpen;
                                    } else {
                                        InsertPoetry(e);
                                    }
                                } catch (Exception ex) {
                                    log.Error(ex.StackTrace);
                                } finally {
                                    Mouse.Capture(null);
                                }
                            }));
                        });

                    });
                }
                return insertPoetryClassTool;
            }
        }

        /// <summary>
        /// 搜索弹窗列表
        /// </summary>
        private void InsertPoetry(LassoPoetry parameter) {
            // An item is used only when it carries poetry data. Without one, an entry is inserted
            // only when the list holds exactly one; with zero or several entries nothing happens.
            if (parameter != null && parameter.PoetryInfo != null) {
                CreatePoetryCardOrSearchWindow(parameter);
            } else if (Poetryinfolist?.Count == 1) {
                CreatePoetryCardOrSearchWindow(Poetryinfolist.FirstOrDefault());
            }
        }

        private void CreatePoetryCardOrSearchWindow(LassoPoetry parameter) {
            if (parameter == null)
                return;
            // Author entries reuse the shared poetry window, reload it with that author and give
            // it the canvas's window as owner. Content entries become a single poetry card on the
            // canvas. Any other group type only switches to the pointer tool.
            switch (parameter.PoetryGroupType) {
                case PoetryGroupType.Author:
                    MorePoetryWindow morePoetryWindow = MorePoetryWindow.Instance;
                    morePoetryWindow.Close();
                    morePoetryWindow.FromAuthor(parameter.PoetryInfo.Author,"","");
                    morePoetryWindow.Show();
                    if (ownerCanvas != null)
                    {
                        Window owner = Window.GetWindow(ownerCanvas);
                        morePoetryWindow.Owner = owner;
                    }
                    GernerMethod.SendDotModel(DotOperaType.Poet, "lasso", "诗人");
                    break;
                case PoetryGroupType.PoetryContent:
                    List<PoetryCardControl> pccl = new List<PoetryCardControl>();
                    PoetryCardControl pcc = new PoetryCardControl();
                    pcc.Poetry = parameter.PoetryInfo;
                    pcc.Author = pcc.GetAuthorbyPoetry(parameter.PoetryInfo);
                    pccl.Add(pcc);
                    this.OwnerCanvas?.ShowPoetrys(pccl);
                    GernerMethod.SendDotModel(DotOperaType.Verse, "lasso");
                    break;
            }
            this.OwnerCanvas?.SetActiveTool("pointer");
            OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
        }
        #endregion

        #region Event
        private void InitMouseEvent(LassoControl lasso) {
            // Each handler converts the event position into lasso-control coordinates and marks
            // the event handled, so the canvas underneath does not also act on it.
            lasso.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(Lasso_PreviewMouseDown);
            lasso.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(Lasso_PreviewMouseMove);
            lasso.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(Lasso_PreviewMouseUp);
        }

        void Lasso_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            LassoControl lasso = sender as LassoControl;

            if (lasso != null) {
                MouseUp(e.GetPosition(lasso));
                e.Handled = true;
            }
        }

        void Lasso_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            LassoControl lasso = sender as LassoControl;
            if (lasso != null) {
                MouseMove(e.GetPosition(lasso));

                e.Handled = true;
            }
        }

        void Lasso_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            LassoControl lasso = sender as LassoControl;
            if (lasso != null) {
                MouseDown(e.GetPosition(lasso));

                e.Handled = true;
            }
        }
        #endregion

        #region Interface

        public InkType InkType {
            get { return InkType.lasso; }
        }

        public System.Windows.Media.Matrix Matrix {
            get {
                // Without a canvas the identity matrix is returned; otherwise the current page's
                // transform is used.
                if (OwnerCanvas == null) {
                    return System.Windows.Media.Matrix.Identity;
                }
                return this.OwnerCanvas.CurPage.PagePara.Matrix;
            }
        }

        private IAtom data;
        public IAtom Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }

        public bool WindowMousePenetration {
            get { return false; }
        }

        private IAtomAttribute optionSettings;
        public IAtomAttribute OptionSettings {
            get {
                return this.optionSettings;
            }
            set {
                this.optionSettings = value;
            }
        }

        private WhiteBoardCanvas ownerCanvas;
        public WhiteBoardCanvas OwnerCanvas {
            get {
                // If no canvas was assigned, the visual parent of the lasso control is used and
                // cached. This needs Start to have set current.
                if (ownerCanvas == null && current != null) {
                    ownerCanvas = VisualTreeHelper.GetParent((current)) as WhiteBoardCanvas;
                }
                return ownerCanvas;
            }
            set {
                ownerCanvas = value;
            }
        }

        private Window parentWindow;
        public Window ParentWindow
        {
            get
            {
                // Found once by walking up from the lasso control and cached. CircleRecognition
                // activates it when recognition ends.
                if (parentWindow == null && current != null)
                {
                    parentWindow = TreeHelper.TryFindParent<Window>(current);
                }
                return parentWindow;
            }
        }

        private WhiteBoardControl ownerControl;
        public WhiteBoardControl OwnerControl {
            get {
                return ownerControl;
            }
            set {
                ownerControl = value;
            }
        }

        public bool IsPopupMouseOver() {
            // The stylus counts whenever it is over the popup, but the mouse counts only while no
            // stylus device is active.
            return OwnerCanvas?.lasso?.Popup?.IsStylusOver == true || (OwnerCanvas?.lasso?.Popup?.IsMouseOver == true && Stylus.CurrentStylusDevice == null);
        }
        public bool MouseDown(System.Windows.Point point, bool isDouble = false) {
            log.Debug("lasso mouse down:" + point.ToString());
            // A press inside the last loop bounds or on the popup, made after a search, switches
            // straight back to the lasso tool and keeps the loop.
            if (Center.Contains(point) || IsPopupMouseOver()) {
                if (IsKeep) {
                    log.Debug("从搜索切换回圈选");
                    OwnerCanvas?.SetActiveTool("lasso");
                    OwnerControl?.SetToolsClick(OwnerControl?.btnLasso);
                    return true;
                }
            } 
            
            // After a search, a press anywhere else drops the kept loop through Stop and hands the
            // press on by returning false.
            if (IsKeep) {
                log.Debug("不在圈选状态，点击圈选以外的区域 释放圈选");
                IsKeep = false;
                Stop();
                return false;                
            }
            
            if (IsPopupMouseOver()) {
                log.Debug("点击在popup上面");
                return false;
            }

            // A press while a loop is still being drawn is refused, so the loop in progress is not
            // restarted.
            if (canMouseMove) {
                return false;
            }
            Geometry.Clear();
            points.Clear();
            FirstMouseDown();
            // A double press clears the old loop and resets the panels but starts no figure. The
            // first MouseMove then starts the loop instead. The recorded point is added before the
            // start point is cut to whole pixels.
            if (Geometry.Figures.Count == 0 && !isDouble) {
                points.Add(ownerCanvas.PointFromScreen(point));
                Geometry.FillRule = FillRule.Nonzero;
                point = new System.Windows.Point((int)point.X, (int)point.Y);
                PathFigure figure = new PathFigure() {
                    StartPoint = point
                };
                Geometry.Figures.Add(figure);                
                canMouseMove = true;
                canMouseUp = true;
            }
            GernerMethod.SendDotModel(DotOperaType.Lasso);
            return true;
        }

        public void MouseMove(System.Windows.Point point) {
            // Whenever the geometry has no figure, a move starts a new loop from this position and
            // resets the UI, just as a press would.
            if (Geometry.Figures.Count == 0) {
                points.Clear();
                point = new System.Windows.Point((int)point.X, (int)point.Y);
                points.Add(ownerCanvas.PointFromScreen(point));

                Geometry.Clear();
                PathFigure figure = new PathFigure() {
                    StartPoint = point
                };
                Geometry.Figures.Add(figure);
                canMouseMove = true;
                canMouseUp = true;
                FirstMouseDown();
            } else if (canMouseMove) {

                // Each accepted move adds a point cut to whole pixels as a smooth-joined line
                // segment. The converted position is also stored for ActualGeometry.
                point = new System.Windows.Point((int)point.X, (int)point.Y);
                points.Add(ownerCanvas.PointFromScreen(point));

                LassoVisibility = Visibility.Visible;
                LassoEditMode = LassoEditMode.Editing;

                PathFigure figure = Geometry.Figures[0];
                LineSegment segment = new LineSegment(point, true) {
                    IsSmoothJoin = true
                };
                figure.Segments.Add(segment);
            }
        }

        void IDrawTool.Release() {

        }

        private System.Windows.Point GetCursorPoint() {
            SreenPoint p = System.Windows.Forms.Cursor.Position;
            return new System.Windows.Point(p.X, p.Y);
        }

        public async void MouseUp(System.Windows.Point point) {
            canMouseMove = false;
            // Capture is released before any check, so even a discarded loop stops capturing the
            // mouse and stylus.
            current.ReleaseMouseCapture();
            current.ReleaseStylusCapture();

            if (canMouseUp) {
                canMouseUp = false;
                PathFigure figure = null;
                if (Geometry.Figures.Count > 0) {
                    figure = Geometry.Figures[0];
                    figure.IsClosed = true;
                }
                if (points != null && points.Count > 0) {
                    PathFigure actualfigure = null;
                    ActualGeometry.Clear();
                    if (actualGeometry.Figures.Count <= 0) {
                        actualfigure = new PathFigure();
                        ActualGeometry.Figures.Add(actualfigure);
                    } else {
                        actualfigure = ActualGeometry.Figures[0];
                    }
                    // The start point is also added again as the first segment, so ActualGeometry
                    // has one segment for every collected point.
                    actualfigure.StartPoint = points[0];
                    foreach (Point pt in points) {
                        LineSegment segment = new LineSegment(pt, true) {
                            IsSmoothJoin = true
                        };
                        actualfigure.Segments.Add(segment);
                    }
                    points.Clear();
                }
                // Loops under 10 units wide or high, or with two or fewer segments, are thrown
                // away. A quick tap with two moves has two segments and is cleared here without
                // any recognition.
                if (geometry.Bounds.Width < 10 || geometry.Bounds.Height < 10 || figure?.Segments.Count <= 2) {
                    Geometry.Clear();
                    return;
                }
                if (figure == null) {
                    return;
                }

                // The loop is hidden before the screen snapshot is taken, and CircleRecognition
                // shows the control again after capturing. When the network is marked down, a
                // failed usage event is sent and the offline message is shown without uploading.
                LassoVisibility = Visibility.Hidden;
                if (GlobalNotifyProperty.NetError) {
                    GernerMethod.SendDotModel(DotOperaType.LassoInputWord, 0);
                    this.ShowNetError();
                } else {
                    await Task.Run(() => {
                        // Waits 200 ms on a pool thread, then queues recognition on the UI
                        // dispatcher at normal priority, so MouseUp returns without blocking.
                        System.Threading.Thread.Sleep(200);
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.CircleRecognition));
                    });
                }
            }
        }

        private void ShowNetError() {
            // Only applies while this tool is still the canvas's active tool, so a result arriving
            // after the user switched tools does not reopen the popup.
            if (OwnerCanvas == null || !ReferenceEquals(OwnerCanvas.ToolManager.ActiveTool, this)) {
                return;
            }
            LassoEditMode = LassoEditMode.NetError;
            RecognitionVisibility = Visibility.Visible;
            LassoVisibility = Visibility.Visible;
            TextBlockMaxWidth = bound.Width;
            Text = "断网无法识别，请联网后重试";
        }

        private async void CircleRecognition() {
            try {
                PathFigure liFi = Geometry.Figures[0];

                var dpi = DpiUtil.GetDpiScale();
                var netsize = DpiUtil.ScalSize;
                // The scale factors combine the DPI scale with the sizing factor from DpiUtil.
                // Dividing loop sizes by them turns them into screen pixels; with a DPI of 1.5 and
                // a factor of 1, a 200-unit width becomes 300 pixels.
                float scaleX = 1 / (dpi.X * netsize.Width);
                float scaleY = 1 / (dpi.Y * netsize.Height);

                Point mousePosition = current.PointToScreen(bound.Location);

                Bitmap bitmapLasso = UtilTools.GetScreenSnapshot(new System.Drawing.Rectangle((int)mousePosition.X - outwardSize, (int)mousePosition.Y - outwardSize, (int)(bound.Width / scaleX) + outwardSize * 2, (int)(bound.Height / scaleY) + outwardSize * 2));
                current.Visibility = System.Windows.Visibility.Visible;
                // Each loop segment end is turned into one screen-pixel row of x and y. This cast
                // assumes every segment is a LineSegment, which MouseMove guarantees.
                int[,] lines = new int[liFi.Segments.Count, 2];
                for (int i = 0; i < liFi.Segments.Count; i++) {
                    LineSegment line = liFi.Segments[i] as LineSegment;

                    System.Windows.Point pLine = current.PointToScreen(line.Point);
                    int xLine = (int)pLine.X;
                    int yLine = (int)pLine.Y;
                    lines[i, 0] = xLine;
                    lines[i, 1] = yLine;
                }
                string path = Constants.TempFolder + "lassoclip.jpg";
                // The snapshot is saved as a JPEG in the temp folder at its own size, with 60
                // passed to the compression helper, and that file is what is uploaded.
                ImageUtil.CompressImage(bitmapLasso, path, bitmapLasso.Height, bitmapLasso.Width, 60);

                Text = "识别中...";
                RecognitionVisibility = Visibility.Visible;
                LassoVisibility = Visibility.Visible;
                content = null;
                LassoEditMode = LassoEditMode.Loading;
                // The token is read before the upload, so cancellation by a newer press applies to
                // this request only.
                var token = tokenSource.Token;

                // Visible ink inside the loop is collected per stroke and converted from canvas to
                // screen pixels, giving one array of x,y rows per stroke.
                List<List<System.Windows.Point>> points = ownerCanvas.GetVisibleLinePoints(Geometry);
                var strokeList = new List<int[,]>();
                foreach (var pts in points) {
                    int[,] strokes = new int[pts.Count, 2];
                    for (int i = 0; i < pts.Count; i++) {
                        System.Windows.Point pStroke = ownerCanvas.PointToScreen(pts[i]);
                        int xStroke = (int)pStroke.X;
                        int yStroke = (int)pStroke.Y;

                        strokes[i, 0] = xStroke;
                        strokes[i, 1] = yStroke;
                    }
                    strokeList.Add(strokes);
                }
                await Task.Run(() => {
                    try {
                        OcrImage param = new OcrImage();
                        param.Lines = lines;
                        int[,] point = new int[1, 2];
                        // The snapshot origin is sent as a single row with y first and x second,
                        // both reduced by the margin.
                        point[0, 0] = (int)mousePosition.Y - outwardSize;
                        point[0, 1] = (int)mousePosition.X - outwardSize;
                        param.Point = point;
                        param.Strokes = strokeList;
                        content = AIHttpHelper.UploadImgOcr(path, param);
                        // The result of a cancelled request is dropped before it can reach the UI.
                        // The cancellation exception is caught and logged by the inner handler.
                        token.ThrowIfCancellationRequested();

                        Application.Current.Dispatcher.Invoke(() => {
                            DealReault();
                        });
                    } catch (Exception ex) {
                        log.Error(ex);
                    }
                }, token);

            } catch (Exception ex) {
                // Failures before or during the wait, including a token already cancelled before
                // the task starts, show the no-text message only if this tool is still active.
                if (OwnerCanvas == null || !ReferenceEquals(OwnerCanvas.ToolManager.ActiveTool, this)) {
                    return;
                }
                RecognitionVisibility = Visibility.Visible;
                LassoVisibility = Visibility.Visible;
                LassoEditMode = LassoEditMode.Fail;
                TextBlockMaxWidth = bound.Width;
                Text = "未发现文字";
                log.Error(ex);
            } finally {
                // finally runs after the awaited upload, so the usage event reports success only
                // when DealReault set Success.
                GernerMethod.SendDotModel(DotOperaType.LassoInputWord, LassoEditMode == LassoEditMode.Success ? 1 : 0);
                // DoEvents lets the dispatcher process the pending property updates before the
                // parent window is brought to the front.
                DoEvents();
                ParentWindow?.Activate();
            }
        }

        private void DealReault() {
            if (content == null || content.Content == null) {
                log.Error("AIHttpHelper.UploadImgOcr Return Null");
                LassoEditMode = LassoEditMode.Fail;
            } else {
                // A response counts as success only when its Result is non-empty. The type switch
                // below can still override that with Fail.
                LassoEditMode = string.IsNullOrEmpty(content.Content.Result) ? LassoEditMode.Fail : LassoEditMode.Success;
                switch (content.Content.Type) {
                    case AIType.Shape:
                    case AIType.Chart:
                        LassoMode = LassoToolMode.Sentence;
                        this.LassoEditMode = LassoEditMode.Fail;
                        break;
                    case AIType.Hanzi:
                    case AIType.Word:
                        this.LassoMode = LassoToolMode.HanziCard;
                        // Handwritten Chinese becomes a character card, or a poetry card when the
                        // poetry search finds at least one author or verse.
                        if (FindPoetryList(content.Content.Result) >= 1) {
                            this.LassoMode = LassoToolMode.PoetryCard;
                        }
                        break;
                    case AIType.English:
                        LassoMode = LassoToolMode.ECDict;
                        break;
                    //ppt-切换页面
                    case AIType.PptSwitchPage:
                    case AIType.FreeWriting:
                    case AIType.Formula:
                    case AIType.MathSketchPad:
                        LassoMode = LassoToolMode.Sentence;
                        break;
                    default:
                        // Unlisted types go to AddGeometry, which inserts a 3D solid for six
                        // types. The mode and success state are left as they are.
                        this.AddGeometry(content.Content.Type);
                        break;
                }



            }

            if (LassoEditMode == LassoEditMode.Success) {
                // On success the text block width is 80 percent of the loop width, but at least
                // 50. A 200-wide loop gives 160, and a 40-wide loop gives 32, which is raised to
                // 50.
                double width = bound.Width * 0.8;
                TextBlockMaxWidth = width < 50 ? 50 : width;
                Text = content.Content.Text.Replace("\n", " ").Trim();
                this.ShowLassoMenu = Visibility.Visible;
            } else {
                TextBlockMaxWidth = bound.Width;
                // A response carrying the WebException message shows the offline state; any other
                // failure shows the no-text message.
                if (content?.Message == "WebException") {
                    ShowNetError();
                } else {
                    Text = "未发现文字";
                }
            }
        }

        private int FindPoetryList(string keyword) {
            try {
                // The list is created once and then cleared and refilled in place, so existing
                // bindings to the collection stay attached.
                if (Poetryinfolist == null) {
                    Poetryinfolist = new ObservableCollection<LassoPoetry>();
                }
                Poetryinfolist.Clear();
                string poetrysqlpath = Path.Combine(Constants.LocalFolder, "poetry.db");
                // The poetry database in the local folder is preferred. The install directory is
                // tried only when the local file is missing and that directory is set.
                if (!File.Exists(poetrysqlpath)) {
                    if (!string.IsNullOrEmpty(Constants.InstallMateLuncherDirectory)) {
                        poetrysqlpath = Path.Combine(Constants.InstallMateLuncherDirectory, "poetry.db");
                    }
                }
                BLLPoetryInfo bllpoetrinfo = new BLLPoetryInfo("Data Source=" + poetrysqlpath + ";Version=3");
                // The recognized text is split at punctuation into separate keywords, so
                // "床前明月光，疑是地上霜" is searched as two phrases.
                var keyarr = GetKeyWordString(keyword).Trim().Split('\n');
                List<PoetryInfo> poetrieslist = bllpoetrinfo.SearchAuthorByKeyword(keyarr);
                if (poetrieslist != null) {
                    // Author matches are reduced to one per author, and content matches to one per
                    // title and content pair. Authors are added first.
                    poetrieslist = poetrieslist.Distinct((a, b) => a.Author == b.Author).ToList();
                    foreach (PoetryInfo item in poetrieslist) {
                        Poetryinfolist.Add(new LassoPoetry { PoetryGroupType = PoetryGroupType.Author, PoetryInfo = item, HighlightText = keyword });
                    }
                    var poetriesbytitleandcontentlist = bllpoetrinfo.SearchTitleAndContentByKeyword(keyarr);
                    poetriesbytitleandcontentlist = poetriesbytitleandcontentlist.Distinct((a, b) => a.Title == b.Title && a.Content == b.Content).ToList();
                    foreach (PoetryInfo item in poetriesbytitleandcontentlist) {
                        Poetryinfolist.Add(new LassoPoetry { PoetryGroupType = PoetryGroupType.PoetryContent, PoetryInfo = item, HighlightText = keyword });
                    }

                    ICollectionView itemscv = CollectionViewSource.GetDefaultView(Poetryinfolist);
                    if (itemscv != null && itemscv.CanGroup == true) {
                        itemscv.GroupDescriptions.Clear();
                    }
                    // Group headers are added only when both authors and verses were found. The
                    // list is left ungrouped when all matches are of one kind.
                    if (poetrieslist != null && poetrieslist.Count > 0 && poetriesbytitleandcontentlist != null && poetriesbytitleandcontentlist.Count > 0 && itemscv != null && itemscv.CanGroup) {
                        itemscv.GroupDescriptions.Add(new PropertyGroupDescription("PoetryGroupType"));
                    }
                } else {
                    log.Debug("poetSearchList is Null");
                }

            } catch (Exception ex) {
                log.Error(ex.StackTrace);
            }
            // Returns the number of entries. It is zero when nothing matched, and after an
            // exception it is whatever was added before the failure.
            return PoetryinfoCount;
        }
        private string GetKeyWordString(string str) {
            // Each listed ASCII or full-width punctuation character becomes a newline, so
            // splitting on newlines yields the keyword list. Neighbouring marks leave empty
            // pieces.
            string result = Regex.Replace(str, @"[~！@#￥%……&*（）——+：“《》？|~!@#$%^&*()_+{}:""<>?|,./;'[·【】、；‘。、，\-=`]", "\n", RegexOptions.IgnoreCase);
            return result;
        }
        private void AddGeometry(AIType type) {
            // Each insert is queued on the canvas's dispatcher and then switches to the pointer
            // tool. Cone, cube and cylinder use canvas helpers; cuboid, pentagonal prism and
            // sphere pass a fixed serialized description with a fixed placement rectangle. Other
            // types insert nothing.
            switch (type) {
                case AIType.Cone:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        this.OwnerCanvas?.AddCone();
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
                case AIType.Cuboid:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        string solid = "{\"Annulus\":{\"0\":\"#FF000000\"},\"Animations\":{\"0\":\"#011B2920\",\"1\":\"#011B2920\"},\"Type\":1,\"Id\":\"cb2e2db2-d504-4ffb-9503-3422d0024833\",\"Path\":\"\",\"XHeight\":1.0,\"YHeight\":1.0,\"ZHeight\":1.0,\"CameraWidth\":0.0,\"UpDirection\":\"0,0.707106781186547,0.707106781186548\",\"LookDirection\":\"0,6.36440147273419,-8.27817579446387\",\"Position\":\"0,-7.07106781186548,7.07106781186547\",\"ViewHeight\":0.0,\"ViewWidth\":0.0,\"DefaulFill\":null,\"IsUnfold\":true,\"UnfoldUpDirection\":\"-0.271,0.897,-0.35\",\"UnfoldLookDirection\":\"-5.507,-4.427,-7.076\",\"UnfoldPosition\":\"0,0,0\",\"Width\":443.03088751157082,\"Height\":420.5069334093082,\"Animation\":1}";
                        this.OwnerCanvas?.AddSolidGeometry(solid, new Rect(686, 309, 444, 422));
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
                case AIType.Cube:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        this.OwnerCanvas?.AddCube();
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
                case AIType.PentagonalPrism:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        string solid = "{\"Lines\":{\"0\":\"#FF000000\",\"1\":\"#FF000000\",\"2\":\"#FF000000\",\"3\":\"#FF000000\",\"4\":\"#FF000000\",\"5\":\"#FF000000\",\"6\":\"#FF000000\",\"7\":\"#FF000000\",\"8\":\"#FF000000\",\"9\":\"#FF000000\",\"10\":\"#FF000000\",\"11\":\"#FF000000\"},\"Pages\":{\"0\":\"#011B2920\",\"1\":\"#011B2920\",\"2\":\"#011B2920\",\"3\":\"#011B2920\",\"4\":\"#011B2920\",\"5\":\"#011B2920\"},\"Type\":0,\"Id\":\"f99fd474-92f8-4c6f-9f3a-a4508119e449\",\"Path\":\"\",\"XHeight\":1.0,\"YHeight\":1.0,\"ZHeight\":1.0,\"CameraWidth\":0.0,\"UpDirection\":\"-1,0,0\",\"LookDirection\":\"-0.00036979522139724,-11,-0.999874639560909\",\"Position\":\"0,10,0\",\"ViewHeight\":0.0,\"ViewWidth\":0.0,\"DefaulFill\":\"#FFED7D31\",\"IsUnfold\":true,\"UnfoldUpDirection\":\"-0.271,0.897,-0.35\",\"UnfoldLookDirection\":\"-5.507,-4.427,-7.076\",\"UnfoldPosition\":\"0,0,0\",\"Width\":798.86325207462846,\"Height\":601.87839370046311,\"Animation\":1}";
                        this.OwnerCanvas?.AddSolidGeometry(solid, new Rect(526.5, 219, 799, 602));
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
                case AIType.Cylinder:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        this.OwnerCanvas?.AddCylinder();
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
                case AIType.Sphere:
                    OwnerCanvas.Dispatcher.BeginInvoke(new Action(() => {
                        string solid = "{\"Annulus\":{\"0\":\"#FF000000\",\"1\":\"#FF000000\",\"2\":\"#FF000000\",\"3\":\"#FF000000\"},\"Animations\":{ \"0\":\"#011B2920\",\"1\":\"#011B2920\",\"2\":\"#011B2920\"},\"Type\":2,\"Id\":\"ab0e187d-ae97-4a51-aca9-7fe57f805262\",\"Path\":\"\",\"XHeight\":1.0,\"YHeight\":1.0,\"ZHeight\":1.0,\"CameraWidth\":0.0,\"UpDirection\":\"0,1,0\",\"LookDirection\":\"0.000495155660487523,0.000495136806477614,-11\",\"Position\":\"0,0,10\",\"ViewHeight\":0.0,\"ViewWidth\":0.0,\"DefaulFill\":null,\"IsUnfold\":true,\"UnfoldUpDirection\":\"-0.271,0.897,-0.35\",\"UnfoldLookDirection\":\"-5.507,-4.427,-7.076\",\"UnfoldPosition\":\"0,0,0\",\"Width\":640.21958671846664,\"Height\":611.9009849197821,\"Animation\":1}";
                        this.OwnerCanvas?.AddSolidGeometry(solid, new Rect(667, 255, 482, 460));
                        this.OwnerCanvas?.SetActiveTool("pointer");
                        OwnerControl?.SetToolsClick(OwnerControl?.btnPointer);
                    }));
                    break;
            }
        }
        #endregion
        public void DoEvents() {
            try {
                // Pushes a nested dispatcher frame that a Send-priority callback ends. Work
                // already queued at that priority or higher runs before this method returns.
                DispatcherFrame _nestedFrame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Send, new DispatcherOperationCallback(ExitFrame), _nestedFrame);
                Dispatcher.PushFrame(_nestedFrame);
            } catch (Exception ex) {
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Ends the nested frame started by DoEvents by clearing its Continue flag.
        /// </summary>
        public object ExitFrame(object f) {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        private void CircleRecognitionWithClip() {
            var fig = Geometry.Figures[0];
            // The primary screen size is stored in DpiUtil before its sizing factors are read, and
            // the loop coordinates are divided by those factors.
            DpiUtil.BaseSize = new System.Drawing.SizeF(ScreenForm.PrimaryScreen.Bounds.Width, ScreenForm.PrimaryScreen.Bounds.Height);

            float AdaptiveScreenWidth = DpiUtil.ScalSize.Width;
            float AdaptiveScreenHeight = DpiUtil.ScalSize.Height;
            double offsetY = geometry.Bounds.Y / AdaptiveScreenWidth;
            double offsetX = geometry.Bounds.X / AdaptiveScreenHeight;
            GraphicsPath pathGraphicsPath = new GraphicsPath();
            SreenPoint[] pathArray = new SreenPoint[fig.Segments.Count + 1];
            for (int i = 0; i < fig.Segments.Count; i++) {
                LineSegment line = fig.Segments[i] as LineSegment;
                SreenPoint point = new SreenPoint((int)(line.Point.X / AdaptiveScreenWidth - offsetX), (int)(line.Point.Y / AdaptiveScreenHeight - offsetY));
                if (i == 0) {
                    // The first point is also copied into the extra last slot, so the polygon
                    // passed to the clipped snapshot is closed.
                    pathArray[fig.Segments.Count] = point;

                }
                pathArray[i] = point;
            }
            pathGraphicsPath.AddLines(pathArray);
            Bitmap nativelines = UtilTools.GetScreenSnapshot(new System.Drawing.Rectangle((int)(geometry.Bounds.X / AdaptiveScreenWidth), (int)(geometry.Bounds.Y / AdaptiveScreenHeight), (int)(geometry.Bounds.Width / AdaptiveScreenWidth), (int)(geometry.Bounds.Height / AdaptiveScreenHeight)), pathGraphicsPath);
            string nativelinespath = string.Format("{0}{1}.png", Constants.TempFolder, new Guid());
            nativelines.Save(nativelinespath, System.Drawing.Imaging.ImageFormat.Png);
            Task.Run(() => {
            });
        }

        public void Start(WhiteBoardCanvas c) {
            // Both mouse flags are cleared so that a loop left unfinished by an earlier session
            // cannot block the next press.
            this.canMouseMove = false;
            this.canMouseUp = false;
            OwnerCanvas = c;
            // The whiteboard control is looked up in the canvas's window. If none is found, the
            // previous OwnerControl is kept.
            var control = ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(c), false);
            if (control != null) {
                OwnerControl = control;
            }
            current = c.lasso;
            SoundLoadingVisibility = Visibility.Collapsed;
            // A fresh start clears the loop and hides the panels. A return from a search keeps the
            // loop and shows its menu again. IsKeep is cleared in both cases.
            if (!IsKeep) {
                Geometry.Clear();
                LassoVisibility = Visibility.Visible;
                RecognitionVisibility = Visibility.Collapsed;
                ShowLassoMenu = Visibility.Hidden;
            } else {
                LassoVisibility = Visibility.Visible;
                ShowLassoMenu = Visibility.Visible;
            }
            IsKeep = false;
        }

        public void Stop() {
            // After a search only the menu is hidden. Otherwise collapsing the lasso hides every
            // panel and resets the edit state to Default.
            if (keep) {
                log.Debug("保持当前圈选框 隐藏菜单");
                ShowLassoMenu = Visibility.Hidden;
            } else {
                log.Debug("释放当前圈选框");
                LassoVisibility = Visibility.Collapsed;
                LassoEditMode = LassoEditMode.Default;
            }
            if (points != null) {
                points.Clear();
            }
            keep = false;
        }

        public void Clear(bool isLassoMode) {
            // Resets the lasso completely. The empty lasso layer stays visible only when the lasso
            // is still the chosen mode.
            PoetryListPopupIsOpen = false;
            LassoEditMode = LassoEditMode.Default;
            Geometry.Clear();
            LassoVisibility = isLassoMode ? Visibility.Visible : Visibility.Collapsed;
            RecognitionVisibility = Visibility.Collapsed;
            ShowLassoMenu = Visibility.Hidden;
            if (points != null) {
                points.Clear();
            }
            keep = false;
        }

    }

}
