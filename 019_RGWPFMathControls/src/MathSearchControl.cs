/*
 * Shows a math resource browser: a topic tree for the selected school stage on the left and a
 * thumbnail list of the chosen topic's resources on the right. The preview, insert and
 * insert-to-PPT button clicks are passed to the host through events. Startup fetches a code shared
 * by all instances, waits for it on a background thread, then loads the tree with getClass.
 * Selecting a topic runs GetThumbnailItems. Trees, resource lists and each topic's last selection
 * are cached in dictionaries. Background tasks return to the UI through the Dispatcher, and
 * Thumbnail_AddImage shows a placeholder or a retry panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json.Linq;
using RG.WPF.Math.Controls.Enum;
using RG.WPF.Math.Controls.Model;
using RG.WPF.Math.Controls.Tool;
using RG.WPF.Toolkit.Controls;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace RG.WPF.Math.Controls
{
    /// <summary>
    /// Interaction logic for MathSearchControl.xaml
    /// </summary>
    public partial class MathSearchControl : UserControl, IBaseAtom
    {
        /// <summary>
        /// 日志记录器
        /// </summary>
        readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 获取当前code值
        /// </summary>
        static string code = null;
        /// <summary>
        /// 获取选中的资源的ID
        /// </summary>
        public int checkedResourceId { get; set; }
        /// <summary>
        /// Tag text of the thumbnail panel checked by mouse click; null means no panel is checked,
        /// and StackPanel_MouseLeftButtonDownEvent picks its branch from this value.
        /// </summary>
        private string checkId;
        /// <summary>
        /// 获取选中资源的缩略图名称
        /// </summary>
        private Dictionary<int, string> nameDictionary = new Dictionary<int, string>();
        /// <summary>
        /// 获取选中的资源的code
        /// </summary>
        public string nowCode { get; set; }

        /// <summary>
        /// Exposes the static code, so a code fetched by one instance is also seen by later
        /// instances and by the host.
        /// </summary>
        public string LastCode => code;
        /// <summary>
        /// 获取选中的缩略图皮板
        /// </summary>
        private StackPanel checkedStackPanel;
        /// <summary>
        /// 缓存已加载过的节点资源列表数据
        /// </summary>
        private Dictionary<string, ObservableCollection<ResourceModel>> resourceModelDic = new Dictionary<string, ObservableCollection<ResourceModel>>();
        /// <summary>
        /// 缓存已经浏览过节点被选中的资源
        /// </summary>
        private Dictionary<string, ResourceModel> selectedResourceModelDic = new Dictionary<string, ResourceModel>();
        /// <summary>
        /// 获取选中的资源的名称
        /// </summary>
        public string checkedResourceName { get; set; }
        /// <summary>
        /// 刷新状态
        /// </summary>
        private List<DispatcherTimer> timerList = new List<DispatcherTimer>();

        /// <summary>
        /// 定义一个静态只读的路由事件CloseWindowEvent
        /// </summary>
        public static readonly RoutedEvent CloseWindowEvent =
            EventManager.RegisterRoutedEvent(nameof(CloseWindow), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MathSearchControl));
        /// <summary>
        /// 预览按钮点击事件
        /// </summary>
        public event RoutedEventHandler PrviewButtonClick;
        /// <summary>
        /// 添加按钮点击事件
        /// </summary>
        public event RoutedEventHandler InsertButtonClick;
        /// <summary>
        /// 插入PPT按钮点击事件
        /// </summary>
        public event RoutedEventHandler InsertPPTButtonClick;
        /// <summary>
        /// 定义关闭窗口路由事件
        /// </summary>
        public event RoutedEventHandler CloseWindow
        {
            // Handlers are stored by the routed-event system, so besides direct subscribers,
            // ancestors can also listen for CloseWindowEvent as it bubbles up.
            add => AddHandler(CloseWindowEvent, value);
            remove => RemoveHandler(CloseWindowEvent, value);
        }
        /// <summary>
        /// 定义一个一级节点资源列表
        /// </summary>
        private List<TreeViewItem> rootList = new List<TreeViewItem>();
        /// <summary>
        /// 定义一个叶子节点资源列表
        /// </summary>
        private List<TreeViewItem> leafList = new List<TreeViewItem>();
        private Style mathTreeViewItemStyle;
        /// <summary>
        /// Topic trees cached per stage key, the first two characters of the stage text; only
        /// non-empty trees are stored, so a stage that returned nothing is fetched again next time.
        /// </summary>
        private Dictionary<string, ObservableCollection<ClassModel>> treeViewDic = new Dictionary<string, ObservableCollection<ClassModel>>();
        private string lastNodeName;

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public MathSearchControl()
        {
            InitializeComponent();
            try
            {
                // With the network flag clear, the code is fetched and awaited off the UI thread;
                // otherwise the offline panel is shown at once.
                if (!GlobalNotifyProperty.NetError)
                {
                    GetCode();
                    int retryTimes = 0;
                    Task.Run(() =>
                   {
                       // Polls every 500 ms and gives up after 10 checks, about 5 seconds; that
                       // specific error text is treated the same as no code yet.
                       while (code == null || code == "未将对象引用设置到对象的实例。")
                       {
                           if (retryTimes == 10)
                           {
                               // On timeout the retry panel is shown; if code is still null, the
                               // getClass call that follows returns without loading anything.
                               Thumbnail_AddImage(2);
                               break;
                           }
                           Thread.Sleep(500);
                           retryTimes++;
                       }
                       // getClass touches the tree view and the waiting box, so it must run on the
                       // UI thread.
                       this.Dispatcher.Invoke(() =>
                        {
                            if (!GlobalNotifyProperty.NetError )
                            {
                                getClass("");
                            }
                            else
                            {
                                Thumbnail_AddImage(2);
                            }
                        });

                   });
                }
                else
                { 
                    Thumbnail_AddImage(2);
                    Task.Run(() =>
                    {
                        // Waits until the host assigns ParentWindow before closing the waiting
                        // box; until then this task keeps polling every 100 ms.
                        while (parentWindow == null)
                        {
                            Thread.Sleep(100);
                        }
                        WaitingBox.CloseMsg(true);
                    });
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
        private ClassModel lastSelectedResourceModel;
        private double scrollBarShowTIme = 0;
        /// <summary>
        /// 根据ID获取列表资源
        /// </summary>
        /// <param name="id"></param>
        private async Task<string> GetAssortsReasources(string id)
        {
            // Always asks for page 1 with up to 100 items. The raw text is returned for
            // GetThumbnailItems to parse.
            string nodeString = (await NetPadWebInterfaces.Main.GetAssortsResource(id,1,100)).ToString();
            return nodeString;

        }
        /// <summary>
        /// 获取code值
        /// </summary>
        private async void GetCode()
        {
            // The method is async void, so callers cannot await it; they only see the result by
            // polling the static code field, which is set once the request returns a non-null
            // value.
            var result = await NetPadWebInterfaces.Main.GetCode();
            var data = result;
            await Task.Run(() => 
            {
                // No code fetched: code stays unset, and the callers' polling shows the retry panel.
                if (data == null )
                {
                    return;
                }
                code = data.ToString();
            });
        }
        /// <summary>
        /// 通过回调获取左侧列表资源
        /// </summary>
        private void getClass(string grade)
        {
            string realGrade;
            // Without a code nothing is loaded and the tree stays as it is.
            if (code!= null)
            {
                // An empty stage falls back to 小学; otherwise the first two characters of the combo
                // text form the key, so the text must have at least two characters.
                if (grade == null || grade=="")
                {
                    realGrade = "小学";
                }
                else
                {
                    realGrade = grade.Substring(0, 2);
                }
                // On a cache hit, rebinding through null makes the tree rebuild from the cached
                // collection; unlike a fresh load, Thumbnail_CheckedFirst is not called on this
                // path.
                if (treeViewDic.ContainsKey(realGrade))
                {
                    treeView.ItemsSource = null;
                    treeView.ItemsSource=treeViewDic[realGrade];
                    return;
                }
   
                // The waiting box is shown on the owning window and closed in both finally blocks
                // below; the inner one runs first because Dispatcher.Invoke blocks until the UI
                // work ends.
                WaitingBox.ShowTransparent(TreeHelper.TryFindParent<Window>(this), SR.GetString("正在加载中，请稍后...."));
                
                Task.Run(async () =>
                {
                    try
                    {
                        string result;
                        try
                        {
                             result = await NetPadWebInterfaces.Main.GetAssorts();                         
                            JObject jsonResult = JObject.Parse(result.ToString());
                            // A reply without response.content is only logged; the outer finally
                            // still closes the waiting box.
                            if (jsonResult == null || jsonResult["response"] == null || jsonResult["response"]["content"] == null)
                            {
                                LogUtil.Log.Info("getClass HttpGet Null Return");
                                return;
                            }
                            this.Dispatcher.Invoke(
                               () =>
                               {
                                   try
                                   {
                                       var listClass = jsonResult["response"]["content"].ToObject<List<ClassModel>>();
                                       if (listClass == null)
                                       {
                                           LogUtil.Log.Info("getClass list is null");
                                           return;
                                       }

                                       // Only 知识点 → level → 数学 is kept, as filtered there.
                                       ObservableCollection<ClassModel> Classmodels = ClassModel.GetMathTree(listClass, realGrade);
                                       // Only a non-empty tree is cached, so an empty result is
                                       // requested again on the next visit to that stage.
                                       if (Classmodels.Count > 0)
                                       {
                                           treeViewDic[realGrade]=Classmodels;
                                       }

                                       treeView.ItemsSource = null;
                                       treeView.ItemsSource = Classmodels;
                                       // Marks the first root topic as selected and resets the
                                       // thumbnail selection to its first item.
                                       Thumbnail_CheckedFirst();
                                   }
                                   catch (Exception e)
                                   {
                                       LogUtil.Log.Error("getClass ShowTreeViewList Error: " + e.GetBaseException());
                                   }
                                   finally
                                   {
                                       treeScrollViewer.ScrollToHome();
                                       WaitingBox.CloseMsg(true);
                                   }
                               });
                        }
                        catch (Exception e)
                        {
                            // Request or JSON failures are only logged; this path shows no retry
                            // panel.
                            LogUtil.Log.Error("getClass HttpGet Error: " + e.GetBaseException());
                        }
                    }
                    finally
                    {
                        WaitingBox.CloseMsg(true);
                    }
                   
                });
            }
        }
        /// <summary>
        /// 左侧头部学段选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                // Stage changes made before the code has arrived are ignored. The tree is cleared
                // first, so it stays empty until getClass rebinds it.
                if (code != null)
                {
                    if (this.treeView != null)
                    {                       
                        this.treeView.ItemsSource = null;
                    }
                    if (((ComboBoxItem)this.comboBox.SelectedItem).Content!=null)
                    {
                        getClass(((ComboBoxItem)this.comboBox.SelectedItem).Content.ToString());
                    }                        
                    
                }
        }
        /// <summary>
        /// 支持预览
        /// </summary>
        private  void button_preview_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the click to the host; a handler must be subscribed beforehand, since
            // Invoke is called on the event directly.
            PrviewButtonClick.Invoke(sender,e);
        }
        /// <summary>
        /// 支持添加
        /// </summary>
        private  void button_insert_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the insert click to the host under the same rule: a subscriber must exist.
            InsertButtonClick.Invoke(sender, e);
        }
        /// <summary>
        /// 支持插入PPT
        /// </summary>
        private void button_insertToPPT_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the insert-to-PPT click; which of the two insert buttons is visible depends
            // on TargetScene.
            InsertPPTButtonClick.Invoke(sender, e);
        }
        /// <summary>
        /// 加载画板缩略图
        /// </summary>
        private void Thumbnail_AddImage(int type)
        {
            // Runs through Dispatcher.Invoke, so the background polling tasks can call it
            // directly; it hides the thumbnail list and replaces the canvas content.
            this.Dispatcher.Invoke(() =>
            {
                Thumbnail.Visibility = Visibility.Collapsed;
                Thumbnail_Canvas.Visibility = Visibility.Visible;
                Thumbnail_Canvas.Children.Clear();
                Label label = new Label()
                {
                    Width = 190,
                    Height = 233,
                    Margin = new Thickness(295, 171, 295, 270)
                };
                ImageBrush brush = new ImageBrush();
                // Type 1 is the empty-topic picture and type 2 the network-error panel; any other
                // value leaves the canvas empty but still hides the list.
                if (type == 1)
                {
                    var res = "pack://application:,,,/RG.WPF.Math.Controls;component/Styles/DrawingImage.xaml";
                    ResourceDictionary source = new ResourceDictionary() { Source = new Uri(res) };
                    var resourceDate = (DrawingImage)source["EmptyDrawingImage"];
                    brush.ImageSource = resourceDate;
                    brush.Stretch = Stretch.Fill;
                    label.Background = brush;
                    Thumbnail_Canvas.Children.Add(label);
                }
                else if (type == 2)
                {//无网
                    var res = "pack://application:,,,/RG.WPF.Math.Controls;component/Styles/DrawingImage.xaml";
                    ResourceDictionary source = new ResourceDictionary() { Source = new Uri(res) };
                    var resourceDate = (DrawingImage)source["NetErrorDrawingImage"];
                    brush.ImageSource = resourceDate;
                    brush.Stretch = Stretch.Fill;
                    // The error picture is drawn 190 by 190, while the empty-topic picture keeps
                    // the 190 by 233 size set above.
                    label.Height = 190;
                    label.Background = brush;
                    Label label2 = new Label()
                    {
                        FontWeight = FontWeight.FromOpenTypeWeight(400),
                        FontSize = 18,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4D524B")),
                        Content = "网络不给力，请稍后重试",
                        Margin = new Thickness(285, 370, 0, 0)
                    };
                    Style style = (Style)(new ResourceDictionary { Source = new Uri("pack://application:,,,/RG.WPF.Math.Controls;component/Styles/ButtonStyle.xaml") })["button_insert_into_ppt_style"];
                    Button btn = new Button
                    {
                        Name = "button_retry",
                        Content = "点击重试",
                        Margin = new Thickness(347, 410, 0, 0),
                        Style = style,
                    };
                    btn.Width = 80;
                    // The retry button reruns the code fetch and tree load through retryBtn_Click.
                    btn.Click += retryBtn_Click;
                    Thumbnail_Canvas.Children.Add(label);
                    Thumbnail_Canvas.Children.Add(label2);
                    Thumbnail_Canvas.Children.Add(btn);
                    // Closes any waiting box still open from the load that failed.
                    WaitingBox.CloseMsg(false);
                }

            });
        }
        /// <summary>
        /// 重试按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void retryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Restores the list view before retrying, so a successful load shows thumbnails again.
            Thumbnail.Visibility = Visibility.Visible;
            Thumbnail_Canvas.Visibility = Visibility.Collapsed;
            Thumbnail_Canvas.Children.Clear();
            GetCode();
            // Same polling as the constructor, 10 checks at 500 ms, started after a fresh code
            // request.
            int retryTimes = 0;
            Task.Run(() =>
            {
                while (code == null || code == "未将对象引用设置到对象的实例。")
                {
                    if (retryTimes == 10)
                    {
                        Thumbnail_AddImage(2);
                        break;
                    }
                    Thread.Sleep(500);
                    retryTimes++;
                }
                // retryTimes reaches 10 only through the timeout break, so the tree is loaded only
                // when the code arrived in time; on timeout the error panel has already been
                // shown.
                if(retryTimes!=10)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (!GlobalNotifyProperty.NetError)
                        {
                            getClass("");
                        }
                        else
                        {
                            Thumbnail_AddImage(2);
                        }
                    });
                }
               

            });
        }
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (treeView.SelectedItem is ClassModel info)
            {
                // Selecting a leaf topic clears any placeholder left on the canvas.
                if (info.Childrens==null || info.Childrens.Count == 0)
                {
                    Thumbnail_Canvas.Children.Clear();
                }
                // While the network flag is set, the error panel is shown and nothing is fetched.
                if (GlobalNotifyProperty.NetError)
                {
                    Thumbnail_AddImage(2);
                    return;
                }
                timerList.Clear();
                if (e.OldValue is ClassModel oi)
                {
                    // The old topic's selected resource is saved before the list is rebound for
                    // the new topic; if nothing was selected, null is stored, and revisiting that
                    // topic then leaves the list unselected.
                    selectedResourceModelDic[oi.Id] = Thumbnail.SelectedItem as ResourceModel;
                }
                GetThumbnailItems(e, info.Id);   
            }
        }
        private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            if(e.OriginalSource is TreeViewItem item)
            {
                // TreeViewItem.Selected bubbles, so OriginalSource is the item actually selected;
                // expanding it reveals its child topics.
                item.IsExpanded = true;
            }
        }
        /// <summary>
        /// 获取右侧列表展示的模板
        /// </summary>
        /// <param name="e"></param>
        private void GetThumbnailItems(RoutedPropertyChangedEventArgs<object> e, string id)
        {
            Task.Run(async () =>
            {
                // Local to this request, so a topic selected meanwhile cannot overwrite it.
                string nodeString = null;
                // Only uncached topics hit the network; for cached topics nodeString stays null
                // and the cached list is used instead.
                if (!resourceModelDic.ContainsKey(id))
                {
                    nodeString = await GetAssortsReasources(id);
                }
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        ObservableCollection<ResourceModel> observableCollection = null;
                        if (!resourceModelDic.ContainsKey(id) || (resourceModelDic.ContainsKey(id) && resourceModelDic[id].Count == 0))
                        {
                            // Resources are read from response.content.data; a missing node or
                            // null text throws, the catch logs it, and the finally closes the
                            // waiting box.
                            JObject jsonResult = JObject.Parse(nodeString);
                            // The waiting box is closed and reopened with the list-loading
                            // message; the finally below closes it once binding ends.
                            WaitingBox.CloseMsg(false);
                            WaitingBox.ShowTransparent(TreeHelper.TryFindParent<Window>(this), SR.GetString("正在加载网络画板列表...."));
                            observableCollection=jsonResult["response"]["content"]["data"].ToObject<ObservableCollection<ResourceModel>>();
                        }
                        else
                        {
                            observableCollection = resourceModelDic[id];
                        }
                        if (observableCollection == null || observableCollection.Count == 0)
                        {
                            // An empty or absent list shows the empty-topic picture and is not
                            // cached, so the topic is fetched again on the next visit.
                            Thumbnail_AddImage(1);
                        }
                        else
                        {
                            resourceModelDic[id] = observableCollection;
                            Thumbnail.Visibility = Visibility.Visible;
                            // Setting ItemsSource to null first makes the list rebuild even when
                            // the same collection is bound again.
                            Thumbnail.ItemsSource = null;
                            Thumbnail.ItemsSource = observableCollection;
                            Thumbnail_Canvas.Visibility = Visibility.Collapsed;
                        }
                        if (Thumbnail.Items.Count > 0)
                        {
                            // The saved item is the same object as in the cached collection, so
                            // assigning SelectedItem selects it again; a topic seen for the first
                            // time starts at its first item.
                            if (selectedResourceModelDic.ContainsKey(id))
                            {
                                this.Thumbnail.SelectedItem = selectedResourceModelDic[id];
                            }
                            else
                            {
                                this.Thumbnail.SelectedIndex = 0;
                            }
                            this.Thumbnail.ScrollIntoView(this.Thumbnail.SelectedItem);
                        }
                    }
                    catch (Exception e1)
                    {
                        LogUtil.Log.Error("treeView_SelectedItemChanged Dispatcher.Invoke Error: " + e1.GetBaseException());
                    }
                    finally
                    {
                        WaitingBox.CloseMsg(false);
                    }

                });
            });
        }
        /// <summary>
        /// MouseEnter事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataBorderMouseOver(object sender, MouseEventArgs e)
        {
            var browser = sender as Border;
            if (browser == null)
            {
                return;
            }
            // Hover highlight: green border while the pointer is over a thumbnail, the same color
            // CheckOneResource uses for a checked panel.
            browser.BorderThickness = new Thickness(2);
            browser.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#56A43D"));

        }
        /// <summary>
        /// MouseLeave事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataBorderMouseLeave(object sender, MouseEventArgs e)
        {
            var browser = sender as Border;
            if (browser == null)
            {
                return;
            }
            // Restores the gray border; the thickness stays 2 in every state, so the layout does
            // not shift.
            browser.BorderThickness = new Thickness(2);
            browser.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#DBDBDB"));

        }
        /// <summary>
        /// 默认选中列表第一项
        /// </summary>
        public void Thumbnail_CheckedFirst()
        {
            // The first root topic is marked selected and the tree is scrolled to the top; the
            // thumbnail selection below applies to whatever the list holds now, since the new
            // topic's resources arrive later through GetThumbnailItems.
            if (treeView.Items.Count > 0)
            {
                var classModel = (treeView.Items[0] as ClassModel);
                if (classModel != null)
                {
                    classModel.IsSelected = true;
                    treeScrollViewer.ScrollToHome();
                    if (Thumbnail.Items.Count > 0)
                    {
                        Thumbnail.SelectedIndex = 0;
                        Thumbnail.ScrollIntoView(Thumbnail.Items[0]);
                    }

                }
            }
        }
        /// <summary>
        /// 缩略图相关操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseLeftButtonDownEvent(object sender, RoutedEventArgs e)
        {
            // Three cases on checkId: with nothing checked, the clicked panel is checked; clicking
            // the checked panel again unchecks it; clicking another panel moves the check. The
            // panel's Tag must be a boxed int that is a key of nameDictionary, because it is both
            // parsed and cast.
            if (checkId == null)
            {
                CheckOneResource(sender as StackPanel);
                this.button_preview.IsEnabled = true;
                this.button_insert.IsEnabled = true;
                this.button_insertToPPT.IsEnabled = true;
                // CheckOneResource has just set checkId to the Tag text, so parsing gets the int
                // back: for example, Tag 42 becomes "42" and then 42.
                checkedResourceId = int.Parse(checkId);
                checkedResourceName = nameDictionary[(int)((StackPanel)sender).Tag];
                // nowCode records the shared code at the moment of checking.
                nowCode = code;

            }
            else if (checkId == ((StackPanel)sender).Tag.ToString())
            {
                // Unchecking turns the border gray, removes the check mark from the inner canvas,
                // disables the buttons and resets every selection field.
                checkId = null;
                ((Border)checkedStackPanel.Parent).BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#DBDBDB"));
                ((Canvas)((Border)checkedStackPanel.Children[0]).Child).Children.Clear();
                this.button_preview.IsEnabled = false;
                this.button_insert.IsEnabled = false;
                this.button_insertToPPT.IsEnabled = false;
                checkedStackPanel = null;
                checkedResourceId = 0;
                checkedResourceName = null;
                nowCode = null;
            }
            else
            {
                // checkedStackPanel still refers to the previous panel here, so its border, style
                // and check mark are reset before the clicked panel is checked.
                checkId = ((StackPanel)sender).Tag.ToString();
                ((Border)checkedStackPanel.Parent).BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#DBDBDB"));
                UIElementCollection uIElements = checkedStackPanel.Children;
                ((Border)checkedStackPanel.Parent).Style = Resources["DataBoderStyle"] as Style;
                ((Canvas)((Border)uIElements[0]).Child).Children.Clear();
                CheckOneResource(sender as StackPanel);
                this.button_preview.IsEnabled = true;
                this.button_insert.IsEnabled = true;
                this.button_insertToPPT.IsEnabled = true;
                checkedResourceId = int.Parse(checkId);
                checkedResourceName = nameDictionary[(int)((StackPanel)sender).Tag];
                nowCode = code;
            }
        }
        private void StackPanel_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            StackPanel_MouseLeftButtonDownEvent(sender, e);
        }

        /// <summary>
        /// 缩略图选中事件
        /// </summary>
        /// <param name="sender"></param>
        private void CheckOneResource(StackPanel sender)
        {
            // The panel must sit inside a Border and have, as its first child, a Border holding a
            // Canvas; the casts throw otherwise.
            DependencyObject borderParent = sender.Parent;
            checkId = sender.Tag.ToString();
            ((Border)borderParent).BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#56A43D"));
            ((Border)borderParent).BorderThickness = new Thickness(2);
            // Stored so the next click can undo this panel's highlight and check mark.
            checkedStackPanel = sender;
            ImageBrush brush = new ImageBrush();
            MemoryStream ms = new MemoryStream();
            // The check-mark bitmap from the embedded resources is written as PNG into a memory
            // stream, which then serves as the image source.
            Properties.Resources.icon_thumbnail_checked.Save(ms, ImageFormat.Png);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();
            brush.ImageSource = image;
            brush.Stretch = Stretch.Fill;
            Label label = new Label()
            {
                Background = brush,
                Width = 16,
                Height = 16
            };
            ((Canvas)((Border)sender.Children[0]).Child).Children.Add(label);
            // The 16 by 16 mark is placed 140 px from the left and 10 px from the top of the
            // thumbnail canvas.
            Canvas.SetLeft(label, 140);
            Canvas.SetTop(label, 10);

        }
        /// <summary>
        /// 跳转链接
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Windows.Documents.Hyperlink hyperlink = sender as System.Windows.Documents.Hyperlink;
            // The handler detaches itself while passing the URL on and attaches again afterwards,
            // so it stays subscribed exactly once.
            hyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
            string url = hyperlink.NavigateUri.AbsoluteUri;
            // The browser launch runs off the UI thread; failures are only logged, with their
            // stack trace.
            Task.Run(() =>
            {
                try
                {
                    NetWorkUtil.OpenUrlAndSetForeground(url);
                }
                catch (Exception ex)
                {
                    log.Error(ex.StackTrace);
                }
            });
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
        }
        /// <summary>
        /// 右侧列表资源发生了变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumbnail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // Any change of the list's selected item, including the ones set in code above, drives
            // the buttons: a ResourceModel enables them and records its Id and Heading. With no
            // selection the buttons are disabled, but checkedResourceId and checkedResourceName
            // keep their last values, and nowCode is not changed here.
            if(Thumbnail.SelectedItem is ResourceModel rm)
            {
                this.button_preview.IsEnabled = true;
                this.button_insert.IsEnabled = true;
                this.button_insertToPPT.IsEnabled = true;
                checkedResourceId = rm.Id;
                checkedResourceName = rm.Heading;
            }
            else
            {
                this.button_preview.IsEnabled = false;
                this.button_insert.IsEnabled = false;
                this.button_insertToPPT.IsEnabled = false;
            }
        }
        private void Thumbnail_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only real vertical movement counts; events with zero vertical change, such as
            // changes of extent alone, return early.
            if (System.Math.Abs(e.VerticalChange) <= 0)
            {
                return;
            }
            ScrollViewer.SetVerticalScrollBarVisibility(Thumbnail, ScrollBarVisibility.Visible);
            // scrollBarShowTIme is a countdown in seconds. The first scroll starts one background
            // task that lowers it by 0.1 every 100 ms and hides the bar after about one second.
            // Later scrolls only reset the value to 1, so the bar hides about one second after the
            // last scroll.
            if (scrollBarShowTIme == 0)
            {
                scrollBarShowTIme = 1;
                Task.Run(() =>
                   {
                       while (scrollBarShowTIme > 0)
                       {
                           scrollBarShowTIme -= 0.1;
                           Thread.Sleep(100);
                       }
                       Dispatcher.Invoke(() =>
                       {
                           ScrollViewer.SetVerticalScrollBarVisibility(Thumbnail, ScrollBarVisibility.Hidden);
                           // Resetting to 0 lets the next scroll start a new countdown task.
                           scrollBarShowTIme = 0;
                       });
                   });
            }
            else
            {
                scrollBarShowTIme = 1;
            }
        }

        /// <summary>
        /// These interface members are not supported by this control; reading or setting them
        /// throws NotSupportedException.
        /// </summary>
        public string Id { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public Point Location { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public System.Windows.Rect Bound => throw new NotSupportedException();

        public System.Windows.Thickness MarginBound => throw new NotSupportedException();

        public bool IsSelected { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool Dirty { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public Matrix ScaleMatrix { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool Resizable => throw new NotSupportedException();

        public bool KeepScale => throw new NotSupportedException();

        public bool CanRotate => throw new NotSupportedException();

        public bool CanTransPoint => throw new NotSupportedException();

        public double Rotate { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        private TARGETSCENE _scene;
        /// <summary>
        /// The scene decides which insert button is visible: files shows the plain insert button,
        /// and any other value shows the insert-to-PPT button.
        /// </summary>
        public TARGETSCENE TargetScene
        {
            get
            {
                return _scene;
            }
            set
            {
                _scene=value;
                if (value==TARGETSCENE.files)
                {
                    button_insert.Visibility = Visibility.Visible;
                    button_insertToPPT.Visibility = Visibility.Collapsed;
                }
                else
                {
                    button_insert.Visibility = Visibility.Collapsed;
                    button_insertToPPT.Visibility = Visibility.Visible;
                }
            }
        }

        public IBaseAtom Clone()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Disposing this control through the interface throws NotSupportedException as well.
        /// </summary>
        public void Dispose()
        {
            throw new NotSupportedException();
        }

        public int HitShape(Point point)
        {
            throw new NotSupportedException();
        }

        public void MoveTo(Rect newRect, int index = 0)
        {
            throw new NotSupportedException();
        }
        private Window parentWindow;

        /// <summary>
        /// Apart from storing the owner window, this is the value the offline startup task waits
        /// for before it closes the waiting box.
        /// </summary>
        public Window ParentWindow { get => parentWindow; set => parentWindow = value; }
    }
}
