/*
 * Hosts a customer service chat page in an embedded Chromium browser inside a draggable WPF
 * window, which appears only after OnlineDownloadHelper reports that the needed component is
 * usable. The progress and timeout callbacks registered in the constructor, the check run each
 * time the window becomes visible, and the browser's frame events all report into
 * AdjustControlsState, which switches an overlay between loading, error and hidden states. Closing
 * the window only hides it, so the browser is created once and reloaded on later showings. The
 * browser is disposed and the global window reference cleared only when the window really closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.CefHandler;
using Com.Zenvelin.Constant;
using Com.Zenvelin.VelriVan.CommonUtils;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.Utils;
using CefSharp;
using CefSharp.Wpf;

namespace Com.Zenvelin.VelriVan.Windows
{
  public partial class CsCenterWindow : Window
  {
    /// <summary>
    ///  在线加载助手类
    /// </summary>
    private OnlineDownloadHelper onlineDownloadHelper = new OnlineDownloadHelper();
    /// <summary>
    /// Created on the first usable-component check and reused after that; null before then and
    /// after the window has closed.
    /// </summary>
    private ChromiumWebBrowser cefWebBrowser;
    /// <summary>
    /// BtnNetErrorTryagain_Click reads this to choose between rechecking the component state and
    /// starting a download straight away.
    /// </summary>
    private int iFlag;//0：表示客服中心在线下载组件成功，1：则未成功
    public CsCenterWindow()
    {
      InitializeComponent();
      // The callbacks are registered here, before any download request, so progress and timeout
      // reports from the helper reach this window.
      onlineDownloadHelper.Initial(OnlineDownladProgressAction, OnlineDownloadTimerOutAction);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // With a network error the error panel (state 3) is shown at once, and the window is still
      // centred below.
      if (GlobalNotifyProperty.NetError)
      {
        AdjustControlsState(3, "网络不给力，请稍后再试");
      }

      SetPostion(true);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      if (cefWebBrowser != null)
      {
        // Disposing releases the embedded browser, and nulling the field keeps anything later from
        // using the disposed instance.
        cefWebBrowser.Dispose();
        cefWebBrowser = null;
      }
      Owner.Activate();
      // Clears the global reference so it no longer points at a closed window.
      GlobalProperty.Instance.CsCenterWin = null;
    }
    /// <summary>
    ///  按下鼠标 移动窗口
    /// </summary>
    private void TopPanelMouseMove(object sender, MouseEventArgs e)
    {
      if (Mouse.LeftButton == MouseButtonState.Pressed)
      {
        // WPF's DragMove throws unless the left button is down, so the check above is needed.
        DragMove();
      }
    }
    /// <summary>
    ///  关闭窗口
    /// </summary>
    private void BtnClose_Close(object sender, RoutedEventArgs e)
    {
      // Hiding instead of closing keeps the window and its browser alive; showing it again fires
      // Window_IsVisibleChanged, which runs the component check again.
      Hide();
      Owner.Activate();
    }
    private void BtnMin_Click(object sender, RoutedEventArgs e)
    {
      WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// 初始化 控件状态 (在线加载助手 调用)
    /// </summary>
    private void InitialControlsStateAction(Constants.OnlineDownloadTypes type, bool isCanUse)
    {
      // The helper may report other download types; only the customer service type is handled
      // here.
      if (type != Constants.OnlineDownloadTypes.Cscenter)
      {
        return;
      }
      if (GlobalNotifyProperty.NetError)
      {
        AdjustControlsState(3, "网络不给力，请稍后再试");
        return;
      }
      if (isCanUse)
      {
        AdjustControlsState(1, "正在加载客服中心，请稍候...");
        // The browser must be created and changed on the UI thread, and this method can be reached
        // from helper callbacks.
        Dispatcher.Invoke(() =>
        {
          if (cefWebBrowser == null)
          {
            string str = "https://webchat-bj.clink.cn/chat.html?accessId=<ACCESS_ID>&language=zh_CN";
            cefWebBrowser = new ChromiumWebBrowser()
            {
              Address = str,
              Margin = new Thickness(1),
              MenuHandler = new MenuHandler(),
              DragHandler = new CefIDragHandler(),
              KeyboardHandler = new CefKeyBoardHandler(),
              LifeSpanHandler = new CefLifeSpanToLocalHandler(),
            };

            gridCef.Children.Add(cefWebBrowser);

            // Removing before adding keeps exactly one subscription per event.
            cefWebBrowser.FrameLoadStart -= new EventHandler<FrameLoadStartEventArgs>(ChromiumWebBrowser_FrameLoadStart);
            cefWebBrowser.FrameLoadStart += new EventHandler<FrameLoadStartEventArgs>(ChromiumWebBrowser_FrameLoadStart);

            cefWebBrowser.FrameLoadEnd -= new EventHandler<FrameLoadEndEventArgs>(ChromiumWebBrowser_FrameLoadEnd);
            cefWebBrowser.FrameLoadEnd += new EventHandler<FrameLoadEndEventArgs>(ChromiumWebBrowser_FrameLoadEnd);
          }
          else
          {
            // An existing browser reloads the same fixed address, so each showing starts a fresh
            // page load.
            cefWebBrowser.Load("https://webchat-bj.clink.cn/chat.html?accessId=<ACCESS_ID>&language=zh_CN");
          }
        });

      }
      else
      {
        // The component is not usable yet, so the overlay starts at 0% and a download is
        // requested; progress comes back through OnlineDownladProgressAction.
        AdjustControlsState(1, "正在下载客服中心组件0%....");
        onlineDownloadHelper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Cscenter);
      }
    }

    private void ChromiumWebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
    {
      LogUtil.Log.ErrorFormat("Window {0} , Level {1} , Message {2}", "CsCenterWindow", e.Level.ToString(), e.Message);
    }
    private void ChromiumWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
    {
      // CefSharp raises this off the UI thread; state 0 hides the whole overlay once a frame
      // finishes.
      Dispatcher.Invoke(() =>
     {
       AdjustControlsState(0, "");
     });
    }

    private void ChromiumWebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
    {
      // Fires for each frame being loaded, so the loading overlay returns until the next
      // FrameLoadEnd.
      Dispatcher.Invoke(() =>
      {
        LogUtil.Log.Debug($"客服中心 ChromiumWebBrowser_FrameLoadStart e.Frame.Parent: {(e.Frame.Parent == null ? "null" : e.Frame.Parent.ToString())}");
        AdjustControlsState(1, "正在加载客服中心，请稍候...");
      });

    }

    /// <summary>
    /// 在线加载 超时
    /// </summary>
    /// <param name="timeroutTypes"></param>
    private void OnlineDownloadTimerOutAction(List<Constants.OnlineDownloadTypes> timeroutTypes)
    {
      foreach (Constants.OnlineDownloadTypes type in timeroutTypes)
      {
        if (type == Constants.OnlineDownloadTypes.Cscenter)
        {
          // If the data turns out usable despite the timeout, the overlay is hidden (state 0);
          // otherwise the error panel (state 2) is shown.
          if (Constants.CheckOnlineDownloadDataIsCanUse(type))
          {
            AdjustControlsState(0, "正在下载客服中心组件0%...");
          }
          else
          {
            AdjustControlsState(2, "网络不给力，请稍后再试");
          }
        }
      }
    }

    /// <summary>
    /// 在线加载 进度回调
    /// </summary>
    /// <param name="info"></param>
    private void OnlineDownladProgressAction(OnlineDownloadHelper.OnlineDownloadInfo info)
    {
      if (info.DownloadType != Constants.OnlineDownloadTypes.Cscenter)
      {
        return;
      }
      Dispatcher.Invoke(() =>
      {
        // Below 100 the download is still running; during unzip a plain loading text is shown
        // instead of a percentage, e.g. 42 during download shows 正在下载客服中心组件42%....
        if (info.ProgressValue < 100)
        {
          if (info.DownloadStep == Constants.OnlineDownloadSteps.UnZip)
          {
            AdjustControlsState(1, "正在加载客服中心，请稍候...");
          }
          else
          {
            AdjustControlsState(1, $"正在下载客服中心组件{info.ProgressValue}%...");
          }

        }
        else
        {
          // At 100, a usable result re-enters InitialControlsStateAction to build or reload the
          // browser; a failure during the download step shows the network message, and a failure
          // in any other step shows the load failure message.
          if (info.IsCanUse)
          {
            InitialControlsStateAction(Constants.OnlineDownloadTypes.Cscenter, true);
          }
          else
          {
            if (info.DownloadStep == Constants.OnlineDownloadSteps.Download)
            {
              AdjustControlsState(2, "网络不给力，请稍后再试");
            }
            else
            {
              AdjustControlsState(2, "加载失败，请稍后再试");
            }

          }
        }
      });
    }
    /// <summary>
    /// 设置控件状态
    /// </summary>
    /// <param name="windowState">0:加载完成;1:在线加载;2:在线加载失败;3:网络错误</param>
    /// <param name="desc">文字描述</param>
    /// <param name="secondDesc">第二行文字</param>
    private void AdjustControlsState(int windowState, string desc = "", string secondDesc = "")
    {
      // Calls from another thread are re-dispatched to the UI thread and then return, so the
      // control updates below run only on the UI thread.
      if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          AdjustControlsState(windowState, desc);
        });
        return;
      }
      // For example, state 2 keeps grdDown visible, hides the progress panel, shows
      // spErrorDownload and writes desc to tbNetErrorName.
      grdDown.Visibility = windowState == 0 ? Visibility.Hidden : Visibility.Visible;
      spOnlineDownloadling.Visibility = windowState == 1 ? Visibility.Visible : Visibility.Hidden;
      spErrorDownload.Visibility = windowState == 2 || windowState == 3 ? Visibility.Visible : Visibility.Hidden;

      if (windowState == 1)
      {
        lblOnlineDownloadInfo.Text = desc;
      }
      else if (windowState == 2)
      {
        tbNetErrorName.Text = desc;
      }
      else if (windowState == 3)
      {
        tbNetErrorName.Text = desc;
      }
    }

    /// <summary>
    /// 下载客服中心
    /// </summary>
    private void BtnNetErrorTryagain_Click(object sender, RoutedEventArgs e)
    {
      // When iFlag is 0, the helper rechecks the component and answers through
      // InitialControlsStateAction; otherwise a download starts directly.
      if (iFlag == 0)
      {
        onlineDownloadHelper.InitialControlsState(InitialControlsStateAction, Constants.OnlineDownloadTypes.Cscenter);
      }
      else
      {
        AdjustControlsState(1, "正在下载客服中心组件0%...");
        onlineDownloadHelper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Cscenter);
      }
    }

    private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Checks run only when the window becomes visible; on hiding, SetPostion(false) returns
      // without moving the window.
      if ((bool)e.NewValue)
      {
        if (GlobalNotifyProperty.NetError)
        {
          AdjustControlsState(3, "网络不给力，请稍后再试");
        }
        else
        {
          onlineDownloadHelper.InitialControlsState(InitialControlsStateAction, Constants.OnlineDownloadTypes.Cscenter);
        }
      }
      SetPostion((bool)e.NewValue);
    }

    /// <summary>
    /// 调整位置  显示时调整 左右位置  上部不动 高度自适应
    /// </summary>
    /// <param name="isSet"></param>
    private void SetPostion(bool isSet = false)
    {
      if (!isSet)
      {
        return;
      }
      // Centres on the owner, e.g. owner Left 100 and width 800 with a window width of 400 gives
      // 100 + 400 - 200 = 300.
      Left = Owner.Left + Owner.ActualWidth / 2 - this.ActualWidth / 2;
      Top = Owner.Top + Owner.ActualHeight / 2 - this.ActualHeight / 2;

      // A left edge past the primary screen's width falls back to the owner's left, a negative one
      // becomes 0, and a top past the screen height falls back to the owner's top.
      if (Left > SystemParameters.PrimaryScreenWidth)
      {
        Left = Owner.Left;
      }
      if (Left < 0)
      {
        Left = 0;
      }
      if (Top > SystemParameters.PrimaryScreenHeight)
      {
        Top = Owner.Top;
      }
    }
  }
}
