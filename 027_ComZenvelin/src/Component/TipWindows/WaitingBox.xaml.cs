/*
 * Manages a single reused loading window that shows a message over a colored backdrop together
 * with an animated two-dot indicator. Show and ShowTransparent build WaitingShowParams. Show
 * marshals to the UI thread, and CreateWin creates or reconfigures the static instance and
 * positions it before it is shown. An optional callback runs asynchronously once the window is
 * loaded, and OnComplate closes the window when it finishes. CloseMsg either hides the instance
 * for reuse or closes it, and closing clears the static field. A second path, chosen by
 * RunDispaster, renders the dots on their own STA thread through a HostVisual.
 */
using Com.Zenvelin.Component.Tras;
using Com.Zenvelin.Constant;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Com.Zenvelin.Component.TipWindows
{
    public partial class WaitingBox : Window
    {
        /// <summary>
        /// Work run asynchronously while the box is shown; when it completes, the box closes.
        /// </summary>
        Action callback;
        Timer timer;
        /// <summary>
        /// The one instance. A hidden box keeps it for reuse, and OnClosed clears it when the box
        /// closes.
        /// </summary>
        static WaitingBox win;

        /// <summary>
        /// Message
        /// </summary>
        public string Text
        {
            get
            {
                return txtMessage.Text;
            }
            set
            {
                txtMessage.Text = value;
                // An empty or whitespace message collapses the text, so only the indicator shows.
                if (string.IsNullOrWhiteSpace(value))
                {
                    txtMessage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtMessage.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Back Color
        /// </summary>
        public Brush BackColor
        {
            get
            {
                return bdBackground.Background;
            }
            set
            {
                bdBackground.Background = value;
            }
        }

        /// <summary>
        /// message text Brush
        /// </summary>
        public Brush TextBrush
        {
            get
            {
                return txtMessage.Foreground;
            }
            set
            {
                txtMessage.Foreground = value;
            }
        }

        Dispatcher _dispatcher;
        Thread thread = null;
        /// <summary>
        /// Set by the render thread once its visual is attached; CloseMsg waits on it.
        /// </summary>
        bool isLoadend = false;
        bool runDispaster = false;

        /// <summary>
        /// Run Star
        /// </summary>
        public bool RunDispaster
        {
            get
            {
                return runDispaster;
            }

            // True shows the hosted visual from the render thread; false shows the in-window
            // twoPointLoading indicator.
            private set
            {
                runDispaster = value;
                if (value)
                {
                    visualWrapper.Visibility = Visibility.Visible;
                    twoPointLoading.Visibility = Visibility.Collapsed;
                }
                else
                {
                    visualWrapper.Visibility = Visibility.Collapsed;
                    twoPointLoading.Visibility = Visibility.Visible;
                }
            }
        }

        public bool Result = true;

        private WaitingBox()
        {
            InitializeComponent();
            Loaded += WaitingBox_Loaded;
            DpiUtil.UpdateWindowSize(this);
        }
        public WaitingBox(Action callback) : this()
        {
            this.callback = callback;
        }

        /// <summary>
        ///  Show message
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mes">message</param>
        /// <param name="callback"></param>
        public static void Show(FrameworkElement owner, string mes = "加载中...", Action callback = null, string brush = null, string textBrush = null)
        {
            try
            {
                Show(new WaitingShowParams()
                {
                    Owner = owner,
                    Mes = SR.GetString(mes),
                    Callback = callback,
                    Brush = brush,
                    TextBrush = textBrush
                });
            }
            catch (Exception er)
            {
                if (win != null)
                {
                    LogUtil.Log.Error("ShowDialog", er);
                }
            }
        }

        /// <summary>
        /// Show transparent Status Bar
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mes">message</param>
        public static void ShowTransparent(System.Windows.FrameworkElement owner, string mes = "加载中...")
        {
            // #01FFFFFF is white with alpha 1 of 255, which gives a nearly invisible backdrop.
            Show(new WaitingShowParams()
            {
                Owner = owner,
                Mes = SR.GetString(mes),
                Brush = "#01FFFFFF",
                TextBrush = "Brushes.Text.Normal"
            });
        }

        /// <summary>
        /// Show message
        /// </summary>
        /// <param name="showParams">owner, message, callback and colors</param>
        public static void Show(WaitingShowParams showParams)
        {
            try
            {
                LogUtil.Log.Info("WaitingBox Show:" + showParams.Mes);
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    // Synchronous Invoke, so the box exists and is shown by the time a background
                    // caller returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(delegate
                    {
                        Show(showParams);
                    });
                    return;
                }
                CreateWin(showParams);
                // Read before Show, because showing a new window loads it and would make IsLoaded
                // true.
                bool wasLoaded = win.IsLoaded;
                win.Show();
                // A reused window that is already loaded gets no new Loaded event, so its callback
                // is started here.
                if (wasLoaded && win.callback != null)
                {
                    // Action.BeginInvoke runs the callback on a thread-pool thread and calls
                    // OnComplate when it finishes.
                    win.callback.BeginInvoke(win.OnComplate, null);
                }
            }
            catch (Exception er)
            {
                if (win != null)
                {
                    LogUtil.Log.Error("ShowDialog", er);
                }
            }
        }

        /// <summary>
        /// Close message
        /// </summary>
        public static void CloseMsg(bool isHide = true)
        {
            if (Application.Current == null)
            {
                return;
            }
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CloseMsg(isHide);
                });
                return;
            }
            try
            {
                // A box is hidden or closed even if it has not loaded yet.
                if (win != null)
                {
                    LogUtil.Log.Info("WaitingBox CloseMsg:" + win.isLoadend);
                    var wtime = 0;
                    // Waits only while the render thread is in use. It sleeps 10 ms at a time
                    // until isLoadend is set and breaks once wtime reaches 201, so the UI thread
                    // waits at most about 2 s.
                    while (win.RunDispaster && !win.isLoadend)
                    {
                        Thread.Sleep(10);
                        wtime++;
                        if (wtime > 200)
                        {
                            break;
                        }
                    }

                    if (isHide)
                    {
                        // Detaching the owner leaves the hidden box tied to no window; the next
                        // CreateWin may assign a new one.
                        win.Owner = null;
                        win.Hide();
                    }
                    else
                    {
                        // Closing runs OnClosed, which also clears win, so the next Show builds a
                        // new window.
                        win.Close();
                        win = null;
                    }
                }
            }
            catch
            {
            };
        }

        private void Wb_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (timer != null)
                {
                    // Stopping the timer ends the animation ticks before the window goes away.
                    timer.Stop();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("Wb_Closing", ex);
            }
        }

        private void MutiCreateElement()
        {
            HostVisual hostVisual = null;
            try
            {
                LogUtil.Log.Info("MutiCreateElement Begin");
                hostVisual = new HostVisual();
                // The HostVisual is the bridge that lets the render thread's visual tree appear
                // inside visualWrapper.
                visualWrapper.Child = hostVisual;

                if (RunDispaster)
                {
                    var notify = new AutoResetEvent(false);
                    // WPF elements need an STA thread. The thread is a background thread so it
                    // does not keep the process alive.
                    thread = new Thread((o) =>
                    {
                        CreateElementThread(hostVisual, notify);
                    })
                    {
                        Name = "WebBrowserw",
                        IsBackground = true,
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }

                LogUtil.Log.Info("MutiCreateElement End");
            }
            catch (Exception er)
            {
                LogUtil.Log.Error("MutiCreateElement", er);
            }
        }

        private void CreateElementThread(HostVisual hostVisual, AutoResetEvent notify)
        {
            try
            {
                LogUtil.Log.Info("CreateElementThread Begin");
                // Binds the visual built on this thread to hostVisual, so this thread owns and
                // renders it.
                VisualTargetPresentationSource vts = new VisualTargetPresentationSource(hostVisual);
                Visual visual = CreateEllipse();
                vts.RootVisual = visual;

                // Store the dispatcher for shutdown later
                this._dispatcher = Dispatcher.CurrentDispatcher;
                // Signals CloseMsg that the hosted visual is ready.
                this.isLoadend = true; ;
                // Start dispatcher
                Dispatcher.Run();
                // Reached only after this thread's dispatcher shuts down, because Dispatcher.Run
                // pumps messages, including the animation ticks, until then.
                LogUtil.Log.Info("CreateElementThread End");
            }
            catch (Exception er)
            {
                LogUtil.Log.Error("CreateElementThread", er);
            }
            finally
            {
                thread = null;
            }
        }

        private Visual CreateEllipse()
        {
            // Two dots, 18 and 10 across at first, each centred in a 36×36 border; the first timer
            // tick resizes both.
            var elp1 = new Ellipse()
            {
                Width = 18,
                Height = 18,
                Fill = SR.GetValue("Brushes.Brand.Main") as Brush,
            };

            var box1 = new Border()
            {
                Width = 36,
                Height = 36,
                Margin = new Thickness(0),
                Child = elp1,
            };

            var elp2 = new Ellipse()
            {
                Width = 10,
                Height = 10,
                Fill = SR.GetValue("Brushes.Brand.Sub") as Brush,
            };

            var box2 = new Border()
            {
                Width = 36,
                Height = 36,
                Margin = new Thickness(0),
                Child = elp2,
            };

            var contain = new Canvas()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 64,
                Height = 64,
            };

            contain.Children.Add(box1);
            // Both boxes start 14 down, which centres a box 36 high in the 64-high canvas; after
            // that only Left changes.
            Canvas.SetTop(box1, 14);

            contain.Children.Add(box2);
            Canvas.SetTop(box2, 14);

            contain.Loaded += StackPanel_Loaded;

            return new Border()
            {
                Child = contain,
                Width = 64,
                Height = 64,
            };
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var sp = sender as Canvas;

            int start = 0;

            // Ticks every 50 ms on a timer thread, so each update is posted to the dispatcher that
            // owns the canvas.
            timer = BasicUtil.SetTimers(() =>
            {
                sp.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // start cycles 1…31 and then 0, a 32-tick loop that lasts 1.6 s at 50 ms per
                    // tick.
                    start = (start + 1) % 32;

                    int lv = start % 16;

                    // offterSize rises from 0 to 8 and falls back to 0 over each half-cycle. It is
                    // positive in the first half and negative when start > 16; for example, start
                    // 8 gives 8, start 24 gives −8 and start 16 gives 0.
                    int offterSize = (start > 16 ? -1 : 1) * (8 - Math.Abs(8 - lv));

                    // lv is now a triangle 0…16…0 across the whole cycle and drives the horizontal
                    // position.
                    lv = 16 - Math.Abs(16 - start);

                    var box1 = (sp.Children[0] as Border);
                    // box1 moves between −11 and 37 while box2 mirrors it between 40 and −8, so
                    // the dots swap sides. For example, start 8 puts box1 at 13 and box2 at 16.
                    Canvas.SetLeft(box1, lv * 3 - 11);

                    // The dot growing past 14 is drawn in front. At start 8, box1 has z 8 and size
                    // 22 while box2 has z −8 and size 6; at start 24 the roles reverse.
                    Panel.SetZIndex(box1, offterSize);

                    var ellp1 = box1.Child as Ellipse;
                    ellp1.Width = ellp1.Height = 14 + offterSize;

                    var box2 = (sp.Children[1] as Border);
                    Canvas.SetLeft(box2, 40 - lv * 3);

                    Panel.SetZIndex(box2, -offterSize);

                    var ellp2 = box2.Child as Ellipse;
                    ellp2.Width = ellp2.Height = 14 - offterSize;

                }));
            }, 50, true);
            timer.Start();

        }

        protected override void OnClosed(EventArgs e)
        {
            if (thread != null)
            {
                // Thread.Abort stops the render thread, which is blocked in Dispatcher.Run.
                thread.Abort();
                thread = null;
            }
            win = null;
        }

        static void CreateWin(WaitingShowParams showParams)
        {
            LogUtil.Log.Info("WaitingBox CreateWin:" + showParams.Mes);
            var converter = new System.Windows.Media.BrushConverter();
            if (win == null)
            {
                win = new WaitingBox();
            }
            win.callback = showParams.Callback;
            // An owner that is not loaded yet has no screen position, so the box falls back to the
            // screen centre.
            if (showParams.Owner != null && showParams.Owner.IsLoaded)
            {
                if (showParams.Owner is Window)
                {
                    win.Owner = showParams.Owner as Window;
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                else
                {
                    win.Owner = Window.GetWindow(showParams.Owner);
                    // PointToScreen returns device pixels, and dividing by DPI/96 gives WPF units.
                    // For example, DPI 144 gives 1.5, so a centre at (900, 600) px becomes (600,
                    // 400).
                    double dpi = DpiUtil.DPI / 96;
                    var p = showParams.Owner.PointToScreen(new Point(showParams.Owner.ActualWidth / 2, showParams.Owner.ActualHeight / 2));
                    p.X /= dpi;
                    p.Y /= dpi;
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Top = p.Y - win.Height / 2;
                    // When Width is unset (NaN), 54 is used as half the width.
                    win.Left = p.X - (double.IsNaN(win.Width / 2) ? 54 : win.Width / 2);
                }
            }
            else
            {
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            win.Text = showParams.Mes;
            // The text from SR.GetString is parsed by BrushConverter; text it cannot parse throws,
            // and Show's catch logs the error.
            win.BackColor = (Brush)converter.ConvertFromString(SR.GetString(showParams.Brush));
            win.TextBrush = (Brush)converter.ConvertFromString(SR.GetString(showParams.TextBrush));
            win.RunDispaster = false;
        }

        private void WaitingBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (callback != null)
            {
                // Starts the callback on the first load; a reused box that is already loaded
                // starts it in Show instead.
                callback.BeginInvoke(OnComplate, null);
            }
            // Needs the window's HwndSource, which exists only once the window has loaded.
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }

        private void OnComplate(IAsyncResult ar)
        {
            // OnComplate runs on the callback's thread, so Close is marshaled to the window's
            // dispatcher; closing clears win.
            Dispatcher.Invoke(() =>
           {
               Close();
           }
        );
    }
}
}
