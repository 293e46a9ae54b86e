/*
 * Shows a draggable letter-editing window that fades and slides in, lets the user edit a letter,
 * then fades out and reports the outcome through CancelAction or InsertAction. Show loads either
 * the constructor's letter JSON or the control's own current data into letterControl, and once the
 * entrance animation ends it opens the popup and switches the control to text mode. The buttons,
 * the control's cancel event and Cancel all start closeStory, whose Completed handler picks insert
 * or cancel from letterData and then closes the window. Instance builds a new window on the next
 * read after a close, because OnClosed clears it.
 */
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using RG.WPF.Letter.Controls;
using RG.WPF.Letter.Model;
using RG.WPF.Math.Controls;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using System;
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// LetterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LetterWindow : Window, IClassToolWindow
    {
        /// <summary>
        /// Fade-out built once in InitControl and started by every close path; its Completed
        /// handler does the actual callbacks and closing.
        /// </summary>
        Storyboard closeStory;
        Storyboard showStory;
        public Action CancelAction;
        public Action<string, string> InsertAction;
        /// <summary>
        /// Snapshot of letterControl's data taken at the start of Show, used as the content when no
        /// letter JSON was given.
        /// </summary>
        private SaveLetterInfo baseInfo;
        private float ratio;
        private float baseHeight;
        private static LetterWindow instance = null;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Created lazily under lockObj so concurrent first reads share one window; after that
        /// window closes, OnClosed resets instance and the next read builds a fresh one, since a
        /// closed WPF window cannot be shown again.
        /// </summary>
        public static LetterWindow Instance
        {
            get
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new LetterWindow();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Starts as the letter JSON passed in, becomes the marker "insert" when the insert button
        /// is pressed and then the screenshot JSON; closeStory's handler branches on it.
        /// </summary>
        private string letterData = string.Empty;
        private bool isShowStoryCompleted = false;
        public LetterWindow(string letter = "", float ratio = 0.42f, float baseHeight = 0f, Action cancelAction = null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            // Starting width only; LetterControl_SizeChanged1 replaces it once letterControl
            // reports its size.
            viewbox.Width = ScreenUtil.ActialWindowScale * 248;
            this.ratio = ratio;
            this.baseHeight = baseHeight;
            letterData = letter;
            CancelAction = cancelAction;
            InsertAction = insertAction;
            InitControl(letter);
            MouseLeftButtonDown += Window_MouseLeftButtonDown;
            letterControl.SizeChanged += LetterControl_SizeChanged1;
            IsVisibleChanged += LetterWindow_IsVisibleChanged;
            popup.Opened += Popup_Opened;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            ClassToolWindowHelper.UpdatePopupLevel(false, popup);
        }

        private void LetterWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                btnInsert.Visibility = btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                btnInsert.Visibility = btnCancel.Visibility = Visibility.Hidden;
            }
        }

        private void LetterControl_SizeChanged1(object sender, SizeChangedEventArgs e)
        {
            // Scales the control width plus gridMain's side margins; a 200 wide control with
            // margins 10 and 10 at scale 1.5 gives (200 + 20) × 1.5 = 330.
            viewbox.Width = (e.NewSize.Width + gridMain.Margin.Left + gridMain.Margin.Right) * ScreenUtil.ActialWindowScale;
        }
        /// <summary>
        /// Hides Window.Show with new, so a call through a Window reference skips the content
        /// loading and the animation.
        /// </summary>
        public new void Show()
        {
            baseInfo = letterControl.GetLetterJsonData(null);

            if (!string.IsNullOrEmpty(letterData))
            {
                var info = JsonConvert.DeserializeObject<SaveLetterInfo>(letterData);
                letterControl.SetText(info);
            }
            else
            {
                letterControl.SetText(baseInfo);
            }

            // Opacity starts at 0 so the window does not appear at full strength before the
            // fade-in begins.
            this.Opacity = 0;
            base.Show();

            double top = Top;

            Storyboard story = new Storyboard();
            // Moves Top from 20 units above the current position down to it over 0.3 s, alongside
            // the fade from 0 to 1.
            var ani1 = new DoubleAnimation(top - 20, top, new Duration(TimeSpan.FromSeconds(0.3)));
            var ani2 = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));//Opacity
            story.Children.Add(ani1);
            story.Children.Add(ani2);

            Storyboard.SetTarget(ani1, this);
            Storyboard.SetTarget(ani2, this);
            Storyboard.SetTargetProperty(ani1, new PropertyPath(Window.TopProperty));
            Storyboard.SetTargetProperty(ani2, new PropertyPath(Window.OpacityProperty));

            // Because Top is being animated, the popup is opened and the text focused only here,
            // once the window is at its final position.
            story.Completed += (object s, EventArgs a) =>
            {
                popup.Topmost = true;
                popup.IsOpen = true;
                PopupLocation.Visibility = Visibility.Visible;
                letterControl.Mode = RG.WPF.Toolkit.Controls.LetterTextBox.LetterMode.Text;
                letterControl.FocusText();
                isShowStoryCompleted = true;
            };

            story.Begin(this, true);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the window be dragged from any point whose left mouse-down reaches this
            // handler.
            this.DragMove();
        }
        private void InitControl(string letter)
        {
            closeStory = new Storyboard();
            var ani1 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.15)));//Opacity
            closeStory.Children.Add(ani1);
            Storyboard.SetTarget(ani1, this);
            Storyboard.SetTargetProperty(ani1, new PropertyPath(Window.OpacityProperty));
            closeStory.Completed += (object s, EventArgs a) =>
            {
                // A letterData of "insert" means the insert button was used: the control is
                // captured as screenshot JSON, and that JSON and its Path go to InsertAction. Any
                // other non-empty value, such as the original letter after a cancel, leads to
                // CancelAction.
                if(!string.IsNullOrEmpty(letterData))
                {
                    if(letterData == "insert")
                    {
                        letterData = letterControl.CreateElementScreenshot();
                        var info = JsonConvert.DeserializeObject<SaveLetterInfo>(letterData);
                        InsertAction?.Invoke(letterData, info.Path);
                    }
                    else
                    {
                        CancelAction?.Invoke();
                    }
                }
                else
                {
                    // letterData is empty in this branch, so the test always passes and an empty
                    // letterData ends in CancelAction.
                    if (letterData != "insert")
                    {
                        CancelAction?.Invoke();
                    }
                }
                
                // Callbacks run before Close; the control's popup flag and Normal mode are reset
                // after it.
                popup.IsOpen = false;
                Close();
                letterControl.IsPopupOpen = false;
                letterControl.Mode = RG.WPF.Toolkit.Controls.LetterTextBox.LetterMode.Normal;
            };



            // The window's cancel button and the control's own CancelClick event share one
            // handler.
            btnInsert.Click += LetterControl_InsertClickAsync;
            btnCancel.Click += LetterControl_CancelClick;
            letterControl.CancelClick += LetterControl_CancelClick;
            letterControl.SizeChanged += LetterControl_SizeChanged;
        }

        private void LetterControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void LetterControl_CancelClick(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void LetterControl_InsertClickAsync(object sender, RoutedEventArgs e)
        {
            // The marker tells closeStory's Completed handler to insert rather than cancel.
            letterData = "insert";
            closeStory.Begin(this, true);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            lock (lockObj)
            {
                // Clears the shared instance only when it is this window, so closing a window made
                // directly with the constructor leaves Instance untouched.
                if (instance == this)
                {
                    instance = null;
                }
            }
        }

        /// <summary>
        /// Raises CancelClickEvent on letterControl, which InitControl wired to
        /// LetterControl_CancelClick, so it takes the same fade-out and cancel path as the buttons.
        /// </summary>
        public void Cancel()
        {
            letterControl.RaiseEvent(new RoutedEventArgs(LetterControl.CancelClickEvent, letterControl));
        }
    }
}
