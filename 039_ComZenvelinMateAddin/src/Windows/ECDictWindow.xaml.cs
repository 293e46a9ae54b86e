/*
 * Hosts an English dictionary control in a draggable window that fades in on Show and fades out
 * before closing. The constructor builds the control in Query mode for an empty word or Modify
 * mode for an existing one, wires its buttons and prepares the close storyboard. Inserting renders
 * a WordControlWindow preview to a PNG under the base folder, serialises the control's info to
 * JSON and hands both to InsertAction. Cancelling runs the fade and, for an existing word, also
 * invokes CancelAction.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using RG.WPF.English.Controls;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.MateAddin.Windows
{
  public partial class ECDictWindow : Window, IClassToolWindow
  {
    private ECDictControl ecdictControl;

    public Action CancelAction;
    /// <summary>
    /// Receives the serialised JSON of the entry and the saved PNG path after each save or
    /// generate.
    /// </summary>
    public Action<string, string> InsertAction;

    private Storyboard closeStory;

    private float ratio;
    private float baseHeight;

    private bool isClosing = true;
    private bool isShowStoryCompleted;
    private string englishData = string.Empty;

    /// <summary>
    /// Its wordControl is rendered to the PNG; the window is shown only briefly inside InsertToPPt
    /// and then hidden.
    /// </summary>
    private WordControlWindow wordControlWindow;

    public ECDictWindow(string english = "", float ratio = 0.42f, float baseHeight = 0, Action cancelAction = null, Action<string, string> insertAction = null)
    {
      InitializeComponent();

      // This width holds only until the control reports its size; EcdictControl_SizeChanged
      // replaces it with the control width times the same scale.
      viewbox.Width = 132 * ScreenUtil.ActialWindowScale;

      this.ratio = ratio;
      this.baseHeight = baseHeight;
      this.CancelAction = cancelAction;
      this.InsertAction = insertAction;

      popup.Opened += Popup_Opened;

      InitControl(english);
      englishData = english;
      this.IsVisibleChanged += ECDictWindow_IsVisibleChanged;

      closeStory = new Storyboard();
      DoubleAnimation closeAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.15)));
      closeStory.Children.Add(closeAnimation);
      Storyboard.SetTarget(closeAnimation, this);
      Storyboard.SetTargetProperty(closeAnimation, new PropertyPath(Window.OpacityProperty));
      // Runs after the 0.15 s fade to zero opacity. CancelAction fires only when the window was
      // opened with an existing word, so an empty query cancels silently.
      closeStory.Completed += (s, a) =>
      {
        isClosing = false;

        if(!string.IsNullOrEmpty(englishData))
          CancelAction?.Invoke();

        popup.IsOpen = false;

        this.Close();
      };

      this.MouseLeftButtonDown += Window_MouseLeftButtonDown;

      // Editing an existing word opens the popup immediately; otherwise it stays closed.
      if(!string.IsNullOrEmpty(english))
      {
        popup.Topmost = true;
        popup.IsOpen = true;
      }
      else
      {
        popup.IsOpen = false;
      }

      wordControlWindow = new WordControlWindow();
    }

    private void Popup_Opened(object sender, EventArgs e)
    {
      ClassToolWindowHelper.UpdatePopupLevel(false, popup);
    }

    private void ECDictWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if(!string.IsNullOrEmpty(englishData))
      {
        if(this.IsVisible)
        {
          btnSave.Visibility = btnCancel.Visibility = Visibility.Visible;
        }
        else
        {
          btnSave.Visibility = btnCancel.Visibility = Visibility.Hidden;
        }
      }
    }

    /// <summary>
    /// 展示词典控制框
    /// </summary>
    public new void Show()
    {
      this.Opacity = 0;
      base.Show();

      // The owner is set here, not in the constructor, because WPF rejects an owner window that
      // has not been shown yet.
      wordControlWindow.Owner = this;

      double originTop = this.Top;

      Storyboard story = new Storyboard();

      // Slides down 20 units to the current Top while fading in over 0.3 s; the text box gets
      // focus only after both animations finish.
      DoubleAnimation translateAnimation = new DoubleAnimation(originTop - 20, originTop, new Duration(TimeSpan.FromSeconds(0.3)));
      DoubleAnimation opacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));

      story.Children.Add(translateAnimation);
      story.Children.Add(opacityAnimation);
      Storyboard.SetTarget(translateAnimation, this);
      Storyboard.SetTarget(opacityAnimation, this);
      Storyboard.SetTargetProperty(translateAnimation, new PropertyPath(Window.TopProperty));
      Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(Window.OpacityProperty));
      story.Completed += (s, a) =>
      {
        isShowStoryCompleted = true;
        ecdictControl.FocusText();
      };

      story.Begin(this, true);
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      this.DragMove();
    }

    private void InitControl(string english)
    {
      ecdictControl = new ECDictControl(english, true)
      {
        Mode = string.IsNullOrEmpty(english) ? ECDictControl.ECDictMode.Query : ECDictControl.ECDictMode.Modify,
        DbAddress = Constants.ECDictDbFile
      };

      this.btnSave.Click += ECDictControl_InsertClickAsync;
      this.btnCancel.Click += ECDictControl_CancelClick;

      ecdictControl.CancelClick += ECDictControl_CancelClick;
      ecdictControl.GenerateClick += EcdictControl_GenerateClick;
      ecdictControl.SizeChanged += EcdictControl_SizeChanged;

      this.grid.Children.Add(ecdictControl);
    }

    private void EcdictControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.viewbox.Width = e.NewSize.Width * ScreenUtil.ActialWindowScale;
    }

    /// <summary>
    /// Inserts without closing, then clears the search and refocuses so that another word can be
    /// generated straight away.
    /// </summary>
    private async void EcdictControl_GenerateClick(object sender, RoutedEventArgs e)
    {
      await this.InsertToPPt(false);

      this.ecdictControl.ClearSearch();
      this.ecdictControl.FocusText();
    }

    private void ECDictControl_CancelClick(object sender, RoutedEventArgs e)
    {
      closeStory.Begin(this, true);
    }

    private async void ECDictControl_InsertClickAsync(object sender, RoutedEventArgs e)
    {
      await InsertToPPt(true);
    }

    /// <summary>
    /// The Save button passes true and closes the window directly after inserting, which skips the
    /// fade and CancelAction. The generate path passes false.
    /// </summary>
    private async Task InsertToPPt(bool close)
    {
      if(wordControlWindow == null)
        return;

      try
      {
        var info = ecdictControl.GetInfo();
        // Generate and ModifyGenerate both map to ModifyGenerate. Every other mode, including
        // Query and Modify, is saved as Edit.
        if(ecdictControl.Mode == ECDictControl.ECDictMode.Generate || ecdictControl.Mode == ECDictControl.ECDictMode.ModifyGenerate)
          info.Mode = ECDictControl.ECDictMode.ModifyGenerate;
        else
          info.Mode = ECDictControl.ECDictMode.Edit;

        wordControlWindow.Visibility = Visibility.Visible;
        wordControlWindow.Left = this.Left;
        wordControlWindow.Top = this.Top;
        wordControlWindow.Show();

        wordControlWindow.SetECDictData(info);

        // Gives the preview window time to lay out the new data before its render size is read.
        await Task.Delay(300);

        // Captures at 96 DPI using the rendered size rounded up, so 131.4 by 60.2 becomes a 132 by
        // 61 bitmap. Measure and arrange run first so the control is laid out at that size before
        // rendering.
        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(wordControlWindow.wordControl.RenderSize.Width), (int)Math.Ceiling(wordControlWindow.wordControl.RenderSize.Height), 96, 96, PixelFormats.Default);
        var size = new Size(wordControlWindow.wordControl.RenderSize.Width, wordControlWindow.wordControl.RenderSize.Height);
        wordControlWindow.wordControl.Measure(size);
        wordControlWindow.wordControl.Arrange(new Rect(size));
        bitmap.Render(wordControlWindow.wordControl);

        PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
        pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));

        wordControlWindow.Visibility = Visibility.Hidden;

        string path = System.IO.Path.Combine(Constants.BaseFolder, "mirror");

        if(!Directory.Exists(path))
        {
          Directory.CreateDirectory(path);
        }

        string file;
        // The file is named by the entry Id, so inserting the same entry again writes to the same
        // PNG. The stream's full name becomes info.Path before info is serialised.
        using(FileStream stream = File.Open(System.IO.Path.Combine(path, info.Id + ".png"), FileMode.OpenOrCreate))
        {
          pngBitmapEncoder.Save(stream);
          info.Path = stream.Name;
        }

        file = JsonConvert.SerializeObject(info);

        InsertAction?.Invoke(file, info.Path);
      }
      catch(Exception ex)
      {
        // On any failure the error is logged and InsertAction is skipped, but the window still
        // closes when close is true.
        LogUtil.Log.Error("ECDictWindow InsertToPPt Error: " + ex);
      }

      if(close)
        Close();
    }

    /// <summary>
    /// 取消生成
    /// </summary>
    public void Cancel()
    {
      // Raises the control's cancel routed event as if its own cancel button were clicked.
      this.ecdictControl.RaiseEvent(new RoutedEventArgs(ECDictControl.CancelClickEvent, this.ecdictControl));
    }
  }
}
