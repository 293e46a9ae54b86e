/*
 * Hosts a Chinese character control in a draggable window with fade-in and fade-out animations.
 * The constructor builds the control from the given text with the isJson flag, wires its cancel
 * and insert buttons, and prepares two storyboards that fade opacity to zero. Show slides the
 * window in, and only afterwards opens the popup and allows dragging. At the end of the fade,
 * cancel invokes CancelAction, while insert screenshots the control and passes its JSON and image
 * path to InsertAction; both then close the window.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using RG.WPF.Chinese.Controls;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.MateAddin.Windows
{
  public partial class HanziWindow : Window, IClassToolWindow
  {
    private CharactersControl characterControl;
    public Action CancelAction;
    public Action<string, string> InsertAction;

    private float ratio;
    private float baseHeight;

    private Storyboard closeStory;
    private Storyboard insertStory;
    private bool isShowStoryCompleted;
    private bool isSetZIndex;

    private TimeSpan delayTime = TimeSpan.FromSeconds(0.2);
    private string hanziData = string.Empty;

    public HanziWindow(string hanzi = "", bool isJson = true, float ratio = 0.42f, float baseHeight = 0, Action cancelAction = null, Action<string, string> insertAction = null)
    {
      InitializeComponent();
      // Sets a fixed design height of 442 scaled to the screen. UpdateLayout applies it before the
      // control is added.
      viewbox.Height = 442 * ScreenUtil.ActialWindowScale;
      this.UpdateLayout();
      hanziData = hanzi;
      this.ratio = ratio;
      this.baseHeight = baseHeight;

      this.CancelAction = cancelAction;
      this.InsertAction = insertAction;

      InitControl(hanzi, isJson);
      InitStory();

      this.IsVisibleChanged += HanziWindow_IsVisibleChanged;
      popup.Opened += Popup_Opened;
    }

    private void Popup_Opened(object sender, EventArgs e)
    {
      ClassToolWindowHelper.UpdatePopupLevel(false, popup);
    }

    private void HanziWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The buttons follow window visibility whether or not initial text was supplied.
      if(this.IsVisible)
      {
        btnInsert.Visibility = btnCancel.Visibility = Visibility.Visible;
      }
      else
      {
        btnInsert.Visibility = btnCancel.Visibility = Visibility.Hidden;
      }
    }

    private void InitControl(string hanzi, bool isJson)
    {
      characterControl = new CharactersControl(hanzi, CharacterMode.Parent, isJson);
      characterControl.Height = 418;
      characterControl.MaxLength = 7;
      this.characterControl.BorderBrush = Brushes.Black;
      this.characterControl.BorderThickness = new Thickness(2);
      characterControl.DbAddress = Constants.HanziDbFile;
      this.grid.Children.Add(characterControl);

      this.btnInsert.Click += CharacterControl_InsertClick;
      this.btnCancel.Click += CharacterControl_CancelClick;
      characterControl.CancelClick += CharacterControl_CancelClick;

      this.MouseLeftButtonDown += HanziWindow_MouseLeftButtonDown;
    }

    /// <summary>
    /// 展示汉字控制框
    /// </summary>
    public new void Show()
    {
      this.Opacity = 0;
      base.Show();

      double originTop = this.Top;
      // Top is moved up 20 before the animation so that the window appears where the slide-in
      // begins.
      this.Top = this.Top - 20;

      Storyboard story = new Storyboard();

      DoubleAnimation translateAnimation = new DoubleAnimation(originTop - 20, originTop, new Duration(TimeSpan.FromSeconds(0.3)));
      DoubleAnimation opacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));

      story.Children.Add(translateAnimation); story.Children.Add(opacityAnimation);
      Storyboard.SetTarget(translateAnimation, this);
      Storyboard.SetTarget(opacityAnimation, this);
      Storyboard.SetTargetProperty(translateAnimation, new PropertyPath(Window.TopProperty));
      Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(Window.OpacityProperty));

      // The popup and the cancel and insert buttons are revealed only after the slide-in, and
      // isShowStoryCompleted then enables dragging.
      story.Completed += (s, a) =>
      {
        popup.Topmost = true;
        popup.IsOpen = true;
        PopupLocation.Visibility = Visibility.Visible;
        btnCancel.Visibility = Visibility.Visible;
        btnInsert.Visibility = Visibility.Visible;
        characterControl.FocusToCharacter();
        isShowStoryCompleted = true;
      };
      story.Begin(this, true);
    }

    private void HanziWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Dragging is ignored while the slide-in animation is still changing Top.
      if(!isShowStoryCompleted)
        return;

      try
      {
        base.OnMouseLeftButtonDown(e);

        // DragMove throws if the left button is no longer pressed, so the error is logged here
        // instead of propagating.
        this.DragMove();
      }
      catch(Exception ex)
      {
        LogUtil.Log.Error("HanziWindow_MouseLeftButtonDown Error: " + ex);
      }
    }

    private void CharacterControl_CancelClick(object sender, RoutedEventArgs e)
    {
      closeStory.Begin(this, true);
    }

    private void CharacterControl_InsertClick(object sender, RoutedEventArgs e)
    {
      insertStory.Begin(this, true);
    }

    private void InitStory()
    {
      closeStory = new Storyboard();

      DoubleAnimation closeAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.15)));
      closeStory.Children.Add(closeAnimation);
      Storyboard.SetTarget(closeAnimation, this);
      Storyboard.SetTargetProperty(closeAnimation, new PropertyPath(Window.OpacityProperty));
      closeStory.Completed += (s, a) =>
      {
        // Cancel always invokes CancelAction, whether or not text was supplied, and then closes
        // the popup and the window.
        CancelAction?.Invoke();

        popup.IsOpen = false;

        this.Close();
      };

      insertStory = new Storyboard();
      // The same fade animation instance is shared and keeps its target and property, so insert
      // also fades to zero over 0.15 s before its Completed handler runs.
      insertStory.Children.Add(closeAnimation);
      insertStory.Completed += (s, a) =>
      {
        // The screenshot call returns JSON whose Path entry is read as the image path. That key
        // must be present, or the dictionary lookup throws.
        string file = characterControl.CreateElementScreenshot();
        var info = JsonConvert.DeserializeObject<Dictionary<string, object>>(file);
        InsertAction?.Invoke(file, info["Path"].ToString());

        popup.IsOpen = false;

        this.Close();
      };
    }

    /// <summary>
    /// 取消生成
    /// </summary>
    public void Cancel()
    {
      // Simulates the control's cancel button through its routed event.
      this.characterControl.RaiseEvent(new RoutedEventArgs(CharactersControl.CancelClickEvent, this.characterControl));
    }
  }
}
