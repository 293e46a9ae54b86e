using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Newtonsoft.Json;
using RG.WPF.Physics.Controls.Model;

namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// v-t 图工具：按加速度、初速度、时间画出至多三条匀变速直线运动的 v-t 线，可播放、拖动进度、
    /// 显示频闪点与面积（位移），点选频闪点读数，长按线条删除，撤销恢复，保存 JSON 与截图。
    /// </summary>
    public partial class PhysicsLineToolControl : UserControl
    {
        public RoutedEventHandler UnDoItemAppendEvent;

        public bool IsUndoRedo { get; set; }

        private const int maxLineCount = 3;
        private static readonly int[] acceleratedSpeeds = { -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5 };
        private static readonly int[] initialSpeeds = { -10, -8, -6, -4, -2, 0, 2, 4, 6, 8, 10 };
        private static readonly int[] times = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        private static readonly string[] lineColors = { "#E5483E", "#3196FA", "#4DC47E" };

        private List<PhysicsLineAndPointControl> lines = new List<PhysicsLineAndPointControl>();
        private List<UndoRedo> undoList = new List<UndoRedo>();
        private List<UndoRedo> redoList = new List<UndoRedo>();
        private PhysicsLineAndPointControl selectedLine;
        private SavePhysicsLineInfo info;
        private DispatcherTimer pressTimer;
        private bool isShowPoint = true;
        private bool isShowShardow = false;
        private bool isShowDrawInfo = true;
        private bool isShowDeleteInfo = true;
        /// <summary>
        /// 代码改动下拉框或进度条时为 true，此时不记录修改、不跳转
        /// </summary>
        private bool isCodeChanging = false;

        public PhysicsLineToolControl()
        {
            this.InitializeComponent();
            this.isCodeChanging = true;
            this.FillCombobox(this.comboboxA, acceleratedSpeeds, 7);
            this.FillCombobox(this.comboboxV0, initialSpeeds, 5);
            this.FillCombobox(this.comboboxT, times, 3);
            this.isCodeChanging = false;
            this.pressTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.8) };
            this.pressTimer.Tick += (s, e) =>
            {
                this.pressTimer.Stop();
                if (this.selectedLine != null)
                {
                    this.PushUndoList(new UndoRedo { operatetype = OPERATETYPE.DELETE, target1 = this.selectedLine, selectedIndex1 = this.lines.IndexOf(this.selectedLine) });
                    this.RemoveLine(this.selectedLine);
                    this.UpdateLines();
                }
            };
        }

        public PhysicsLineToolControl(string data, double cornerRadius = 16) : this()
        {
            this._border.CornerRadius = new CornerRadius(16, 16, cornerRadius, cornerRadius);
            this._bottomBorder.CornerRadius = new CornerRadius(0, 0, cornerRadius, cornerRadius);
            this.ApplyInfo(data);
        }

        public PhysicsLineToolControl(SavePhysicsLineInfo info) : this()
        {
            if (info != null)
            {
                this.ApplyInfo(info);
            }
        }

        private void FillCombobox(ComboBox combobox, int[] values, int selectedIndex)
        {
            foreach (int value in values)
            {
                combobox.Items.Add(new ComboBoxItem { Content = value });
            }
            combobox.SelectedIndex = selectedIndex;
        }

        #region lines
        private PhysicsLineAndPointControl CreateLine(double a, double v0, double t, int selectionA, int selectionV0, int selectionT)
        {
            // 颜色取未被占用的第一种
            string color = lineColors.First(c => !this.lines.Any(l => l.Tag as string == c));
            Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            PhysicsLineAndPointControl line = new PhysicsLineAndPointControl(a, v0, v0 + a * t, t,
                this.isShowPoint ? Visibility.Visible : Visibility.Collapsed, brush)
            {
                Tag = color,
                SelectionAcceleratedSpeed = selectionA,
                SelectionInitialSpeed = selectionV0,
                SelectionTime = selectionT
            };
            line.line_click_area.PreviewMouseLeftButtonDown += (s, e) => { this.LinePressDown(line); e.Handled = true; };
            line.line_click_area.PreviewTouchDown += (s, e) => { this.LinePressDown(line); e.Handled = true; };
            line.line_click_area.MouseLeftButtonUp += (s, e) => this.pressTimer.Stop();
            line.line_click_area.MouseLeave += (s, e) => this.pressTimer.Stop();
            line.line_click_area.TouchUp += (s, e) => this.pressTimer.Stop();
            line.PointChangeEvent += this.Line_PointChange;
            line.TimestepEvent += this.Line_Timestep;
            line.CompleteEvent += this.Line_Complete;
            return line;
        }

        private void InsertLine(PhysicsLineAndPointControl line, int index)
        {
            index = Math.Max(0, Math.Min(index, this.lines.Count));
            this.lines.Insert(index, line);
            this._lineGrid.Children.Add(line);
        }

        private void RemoveLine(PhysicsLineAndPointControl line)
        {
            line.stop();
            this.lines.Remove(line);
            this._lineGrid.Children.Remove(line);
            if (this.selectedLine == line)
            {
                this.selectedLine = null;
            }
        }

        /// <summary>
        /// 按所有线的范围重设坐标轴，再把每条线换算到画布上，停在当前进度
        /// </summary>
        private void UpdateLines()
        {
            int xMax = this.lines.Count == 0 ? 4 : this.lines.Max(l => l.XMax);
            int yMax = this.lines.Count == 0 ? 5 : this.lines.Max(l => l.YMax);
            int yMin = this.lines.Count == 0 ? -5 : this.lines.Min(l => l.YMin);
            // 速度全为 0 时纵轴没有跨度，坐标轴不会更新，给正半轴留出 1
            if (yMax == 0 && yMin == 0)
            {
                yMax = 1;
            }
            this._axis.SetAxisRange(xMax, yMax, yMin);
            this.HidePointValue();
            double axisTop = this._axis.getAxisXTop();
            double maxTime = this.lines.Count == 0 ? 1 : this.lines.Max(l => l.Time);
            double timestep = Math.Min(this._slider.Value, maxTime);
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                this._axis.convertAxisToCanvas(0, line.InitialSpeed, ref x1, ref y1);
                this._axis.convertAxisToCanvas(line.Time, line.CurrentSpeed, ref x2, ref y2);
                line.deselectPoint();
                line.updateLineAndPoint(x1, y1, x2, y2, axisTop);
                line.setShardowVisibility(this.isShowShardow ? Visibility.Visible : Visibility.Collapsed);
                line.seek(Math.Min(timestep, line.Time));
                line.setLineSelected(line == this.selectedLine);
            }
            this.isCodeChanging = true;
            this._slider.Maximum = maxTime;
            this._slider.Value = timestep;
            this.isCodeChanging = false;
            this._playButton.Content = "播放";
        }

        private void LinePressDown(PhysicsLineAndPointControl line)
        {
            this.SelectLine(line);
            // 按住不放到时即删除
            this.pressTimer.Stop();
            this.pressTimer.Start();
            if (this.isShowDeleteInfo && line.Visibility == Visibility.Visible)
            {
                this.isShowDeleteInfo = false;
                line.showFirstDeleteInfo();
            }
        }

        private void SelectLine(PhysicsLineAndPointControl line)
        {
            this.selectedLine = line;
            foreach (PhysicsLineAndPointControl item in this.lines)
            {
                item.setLineSelected(item == line);
            }
            if (line == null)
            {
                return;
            }
            // 下拉框显示选中线的参数，不记为修改
            this.isCodeChanging = true;
            this.comboboxA.SelectedIndex = line.SelectionAcceleratedSpeed;
            this.comboboxV0.SelectedIndex = line.SelectionInitialSpeed;
            this.comboboxT.SelectedIndex = line.SelectionTime;
            this.isCodeChanging = false;
        }

        private void UserControl_MouseDown(object sender, RoutedEventArgs e)
        {
            this.pressTimer.Stop();
            this.SelectLine(null);
        }

        private void DrawButton_Click(object sender, RoutedEventArgs e)
        {
            double a = acceleratedSpeeds[this.comboboxA.SelectedIndex];
            double v0 = initialSpeeds[this.comboboxV0.SelectedIndex];
            double t = times[this.comboboxT.SelectedIndex];
            // 至多三条线，相同参数的线不重复画
            if (this.lines.Count >= maxLineCount || this.lines.Any(l => l.Equals(a, v0, v0 + a * t, t)))
            {
                return;
            }
            PhysicsLineAndPointControl line = this.CreateLine(a, v0, t, this.comboboxA.SelectedIndex, this.comboboxV0.SelectedIndex, this.comboboxT.SelectedIndex);
            this.InsertLine(line, this.lines.Count);
            this.PushUndoList(new UndoRedo { operatetype = OPERATETYPE.ADD, target1 = line, selectedIndex1 = this.lines.Count - 1 });
            this.SelectLine(null);
            this.isCodeChanging = true;
            this._slider.Value = 0;
            this.isCodeChanging = false;
            this.UpdateLines();
            this.PlayAll(true);
        }

        private void Parameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 选中线时改下拉框即修改这条线
            if (this.isCodeChanging || this.selectedLine == null || e.RemovedItems.Count == 0)
            {
                return;
            }
            PhysicsLineAndPointControl line = this.selectedLine;
            UndoRedo modify = new UndoRedo { operatetype = OPERATETYPE.MODIFY, target1 = line };
            this.SwapParameters(modify, this.comboboxA.SelectedIndex, this.comboboxV0.SelectedIndex, this.comboboxT.SelectedIndex);
            this.PushUndoList(modify);
            this.UpdateLines();
        }

        /// <summary>
        /// 把线改为给定索引的参数，旧的索引记进 action，同一步在撤销、恢复之间来回使用
        /// </summary>
        private void SwapParameters(UndoRedo action, int selectionA, int selectionV0, int selectionT)
        {
            PhysicsLineAndPointControl line = action.target1 as PhysicsLineAndPointControl;
            action.selectedIndex1 = line.SelectionAcceleratedSpeed;
            action.selectedIndex2 = line.SelectionInitialSpeed;
            action.selectedIndex3 = line.SelectionTime;
            double a = acceleratedSpeeds[selectionA];
            double v0 = initialSpeeds[selectionV0];
            double t = times[selectionT];
            line.updateParameters(a, v0, v0 + a * t, t);
            line.SelectionAcceleratedSpeed = selectionA;
            line.SelectionInitialSpeed = selectionV0;
            line.SelectionTime = selectionT;
        }
        #endregion

        #region play
        private void PlayAll(bool fromStart)
        {
            if (this.lines.Count == 0)
            {
                return;
            }
            this.HidePointValue();
            bool allEnded = this.lines.All(l => l.Timestep >= l.Time);
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                if (fromStart)
                {
                    line.seek(0);
                    line.play();
                }
                else if (allEnded || line.Timestep < line.Time)
                {
                    // 已播完的短线停在末尾，全部播完才从头开始
                    line.resume();
                }
            }
            this._playButton.Content = "暂停";
        }

        private void PauseAll()
        {
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                line.pause();
            }
            this._playButton.Content = "播放";
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.lines.Any(l => l.IsRunning))
            {
                this.PauseAll();
                return;
            }
            this.PlayAll(false);
        }

        private void Line_Timestep(object sender, RoutedEventArgs e)
        {
            this.isCodeChanging = true;
            this._slider.Value = this.lines.Max(l => l.Timestep);
            this.isCodeChanging = false;
        }

        private void Line_Complete(object sender, RoutedEventArgs e)
        {
            if (this.lines.Any(l => l.IsRunning))
            {
                return;
            }
            this._playButton.Content = "播放";
            PhysicsLineAndPointControl line = sender as PhysicsLineAndPointControl;
            if (this.isShowDrawInfo && this.isShowPoint && line != null)
            {
                this.isShowDrawInfo = false;
                line.showFirstDrawInfo();
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.isCodeChanging)
            {
                return;
            }
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                line.seek(Math.Min(e.NewValue, line.Time));
            }
            this._playButton.Content = "播放";
        }

        private void PointButton_Click(object sender, RoutedEventArgs e)
        {
            this.isShowPoint = !this.isShowPoint;
            this._pointButton.Content = this.isShowPoint ? "隐藏频闪点" : "显示频闪点";
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                line.setPointsVisiability(this.isShowPoint ? Visibility.Visible : Visibility.Collapsed);
            }
            if (!this.isShowPoint)
            {
                this.HidePointValue();
            }
        }

        private void ShardowButton_Click(object sender, RoutedEventArgs e)
        {
            this.isShowShardow = !this.isShowShardow;
            this._shardowButton.Content = this.isShowShardow ? "隐藏面积" : "显示面积";
            foreach (PhysicsLineAndPointControl line in this.lines)
            {
                line.setShardowVisibility(this.isShowShardow ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        #endregion

        #region point value
        private void Line_PointChange(object sender, RoutedEventArgs e)
        {
            PhysicsLineAndPointControl line = sender as PhysicsLineAndPointControl;
            foreach (PhysicsLineAndPointControl item in this.lines.Where(l => l != line))
            {
                item.deselectPoint();
            }
            Point? point = line?.getSelectedPoint();
            Point? location = line?.getSelectedPointLocation();
            if (!point.HasValue || !location.HasValue)
            {
                this.HidePointValue();
                return;
            }
            // 虚线连到两轴，时间标在横轴下方，速度标在纵轴左侧
            this._axis.setDottedLineLocation(location);
            this._axis.setAxisValue(point);
            Canvas.SetLeft(this._axis.border_x_value, location.Value.X);
            Canvas.SetTop(this._axis.border_x_value, this._axis.getAxisXTop() + 71);
            Canvas.SetTop(this._axis.border_y_value, location.Value.Y - 12);
            this._axis.setDottedLineVisiability(Visibility.Visible);
            this._axis.setValueVisiablity(Visibility.Visible);
        }

        private void HidePointValue()
        {
            this._axis.setDottedLineVisiability(Visibility.Collapsed);
            this._axis.setValueVisiablity(Visibility.Collapsed);
        }
        #endregion

        #region undo redo
        public void undo()
        {
            if (this.undoList.Count == 0)
            {
                return;
            }
            this.IsUndoRedo = true;
            UndoRedo undo = this.undoList.Last();
            this.undoList.Remove(undo);
            this.OperateUndoRedo(undo, true);
            this.PushRedoList(undo);
            this.IsUndoRedo = false;
        }

        public void redo()
        {
            if (this.redoList.Count == 0)
            {
                return;
            }
            this.IsUndoRedo = true;
            UndoRedo redo = this.redoList.Last();
            this.redoList.Remove(redo);
            this.OperateUndoRedo(redo, false);
            this.PushUndoList(redo, false);
            this.IsUndoRedo = false;
        }

        private void OperateUndoRedo(UndoRedo action, bool isUndo)
        {
            PhysicsLineAndPointControl line = action.target1 as PhysicsLineAndPointControl;
            if (line == null)
            {
                return;
            }
            // 撤销添加、恢复删除是移除；撤销删除、恢复添加是放回原位置
            bool remove = (action.operatetype == OPERATETYPE.ADD) == isUndo;
            switch (action.operatetype)
            {
                case OPERATETYPE.ADD:
                case OPERATETYPE.DELETE:
                    if (remove)
                    {
                        this.RemoveLine(line);
                    }
                    else
                    {
                        this.InsertLine(line, action.selectedIndex1);
                    }
                    break;
                case OPERATETYPE.MODIFY:
                    this.SwapParameters(action, action.selectedIndex1, action.selectedIndex2, action.selectedIndex3);
                    this.SelectLine(this.selectedLine);
                    break;
            }
            this.UpdateLines();
        }

        private void PushUndoList(UndoRedo undo, bool isNew = true)
        {
            // 至多 20 步，丢弃最早的
            this.undoList.Add(undo);
            if (this.undoList.Count > 20)
            {
                this.undoList.RemoveAt(0);
            }
            this.UnDoItemAppendEvent?.Invoke(this, new RoutedEventArgs());
            if (isNew)
            {
                this.redoList.Clear();
            }
        }

        private void PushRedoList(UndoRedo redo)
        {
            this.redoList.Add(redo);
            if (this.redoList.Count > 20)
            {
                this.redoList.RemoveAt(0);
            }
        }
        #endregion

        #region info
        public void ApplyInfo(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            this.ApplyInfo(JsonConvert.DeserializeObject<SavePhysicsLineInfo>(data));
        }

        public void ApplyInfo(SavePhysicsLineInfo info)
        {
            foreach (PhysicsLineAndPointControl line in this.lines.ToList())
            {
                this.RemoveLine(line);
            }
            this.isShowPoint = info.IsShowPoint;
            this.isShowShardow = info.IsShowShardow;
            this._pointButton.Content = this.isShowPoint ? "隐藏频闪点" : "显示频闪点";
            this._shardowButton.Content = this.isShowShardow ? "隐藏面积" : "显示面积";
            foreach (SavePhysicsLineItem item in info.Lines.Take(maxLineCount))
            {
                this.InsertLine(this.CreateLine(item.AcceleratedSpeed, item.InitialSpeed, item.Time,
                    item.SelectionAcceleratedSpeed, item.SelectionInitialSpeed, item.SelectionTime), this.lines.Count);
            }
            this.isCodeChanging = true;
            this._slider.Maximum = Math.Max(1, info.Timestep);
            this._slider.Value = info.Timestep;
            this.isCodeChanging = false;
            this.UpdateLines();
        }

        public SavePhysicsLineInfo createInfo()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (this.info == null)
                {
                    this.info = new SavePhysicsLineInfo();
                }
                this.info.Id = Guid.NewGuid().ToString();
                this.info.IsShowPoint = this.isShowPoint;
                this.info.IsShowShardow = this.isShowShardow;
                this.info.Timestep = this._slider.Value;
                this.info.Lines = this.lines.Select(l => new SavePhysicsLineItem
                {
                    AcceleratedSpeed = l.AcceleratedSpeed,
                    InitialSpeed = l.InitialSpeed,
                    CurrentSpeed = l.CurrentSpeed,
                    Time = l.Time,
                    SelectionAcceleratedSpeed = l.SelectionAcceleratedSpeed,
                    SelectionInitialSpeed = l.SelectionInitialSpeed,
                    SelectionCurrentSpeed = l.SelectionCurrentSpeed,
                    SelectionTime = l.SelectionTime
                }).ToList();
            });
            return this.info;
        }

        public string CreateElementScreenshot()
        {
            // 播放中先暂停，截图与保存的进度一致
            this.PauseAll();
            this.UpdateLayout();
            Size size = this.RenderSize;
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Default);
            this.Measure(this.RenderSize);
            this.Arrange(new Rect(this.RenderSize));
            rtb.Render(this);
            PngBitmapEncoder pngImg = new PngBitmapEncoder();
            pngImg.Frames.Add(BitmapFrame.Create(rtb));
            var tempDir = System.IO.Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            this.info = this.createInfo();
            using (FileStream fs = File.Open(System.IO.Path.Combine(tempDir, this.info.Id + ".png"), FileMode.OpenOrCreate))
            {
                pngImg.Save(fs);
                this.info.Path = fs.Name;
            }
            return JsonConvert.SerializeObject(this.info);
        }
        #endregion
    }
}
