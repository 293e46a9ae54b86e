using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin.Internal.Ink;

namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// 笔迹实时渲染：WPF 的 DynamicRenderer，加上渲染开关、重置、按笔中止与手动补画
    /// Each stroke in progress is kept by stylus id in a table that GlobalProperty knows, so a
    /// split-view sibling that receives the up of a stroke begun here can abort its live ink.
    /// </summary>
    public class DynamicRenderer : System.Windows.Input.StylusPlugIns.DynamicRenderer
    {
        private readonly Dictionary<int, StrokeInfo> _strokeInfos = new Dictionary<int, StrokeInfo>();

        /// <summary>
        /// Registered here, on the UI thread, like the control's other GlobalProperty entries; the
        /// stylus callbacks run on the pen thread under WPF's plug-in lock and take no global lock.
        /// </summary>
        public DynamicRenderer()
        {
            GlobalProperty.Instance.AddStrokeInfo(this, _strokeInfos);
        }

        /// <summary>
        /// 是否渲染，智能笔识别出图形后关闭
        /// </summary>
        public bool CanRender { get; set; } = true;

        /// <summary>
        /// 当前应用是否支持书写加速
        /// </summary>
        public bool IsSupportTurbo { get; set; }

        /// <summary>
        /// 分屏时笔迹的显示范围（白板画布坐标）
        /// </summary>
        public Rect InkPenBound { get; set; }

        /// <summary>
        /// 所在的控件，重置在它的线程上执行
        /// </summary>
        public UIElement UIElement { get; set; }

        /// <summary>
        /// 丢弃所有正在渲染的笔迹；可在任意线程调用
        /// Turning the plug-in off and on again makes WPF drop every live stroke visual.
        /// </summary>
        public void Reset()
        {
            lock (_strokeInfos)
            {
                _strokeInfos.Clear();
            }
            UIElement?.Dispatcher.Invoke(() =>
            {
                if (Enabled)
                {
                    Enabled = false;
                    Enabled = true;
                }
            });
        }

        /// <summary>
        /// 中止某支笔正在渲染的笔迹
        /// WPF cannot drop a single live stroke, so the others in progress are dropped with it.
        /// </summary>
        public void AbortOneStrokes(int stylusId)
        {
            bool found;
            lock (_strokeInfos)
            {
                found = _strokeInfos.ContainsKey(stylusId);
            }
            if (found)
            {
                Reset();
            }
        }

        /// <summary>
        /// 把未作为 Stylus 事件送达的移动补画到该笔的笔迹上
        /// </summary>
        public void MoveRender(int timestamp, StylusDevice stylusDevice)
        {
            if (!CanRender || stylusDevice == null || UIElement == null || stylusDevice.InAir)
            {
                return;
            }
            StrokeInfo si;
            lock (_strokeInfos)
            {
                if (!_strokeInfos.TryGetValue(stylusDevice.Id, out si))
                {
                    return;
                }
            }
            StylusPointCollection points = stylusDevice.GetStylusPoints(UIElement, si.StylusPoints.Description);
            lock (_strokeInfos)
            {
                si.StylusPoints.Add(points);
                si.LastTime = timestamp;
                points = si.StylusPoints.Clone();
            }
            // Reset restarts the live stroke of this device from the given points.
            Reset(stylusDevice, points);
        }

        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            if (!CanRender)
            {
                return;
            }
            lock (_strokeInfos)
            {
                var si = new StrokeInfo(DrawingAttributes, rawStylusInput.StylusDeviceId, rawStylusInput.Timestamp)
                {
                    StylusPoints = rawStylusInput.GetStylusPoints()
                };
                _strokeInfos[rawStylusInput.StylusDeviceId] = si;
            }
            base.OnStylusDown(rawStylusInput);
        }

        protected override void OnStylusMove(RawStylusInput rawStylusInput)
        {
            if (!CanRender)
            {
                return;
            }
            lock (_strokeInfos)
            {
                StrokeInfo si;
                if (_strokeInfos.TryGetValue(rawStylusInput.StylusDeviceId, out si))
                {
                    si.StylusPoints.Add(rawStylusInput.GetStylusPoints());
                    si.LastTime = rawStylusInput.Timestamp;
                }
            }
            base.OnStylusMove(rawStylusInput);
        }

        protected override void OnStylusUp(RawStylusInput rawStylusInput)
        {
            lock (_strokeInfos)
            {
                _strokeInfos.Remove(rawStylusInput.StylusDeviceId);
            }
            base.OnStylusUp(rawStylusInput);
        }
    }
}
