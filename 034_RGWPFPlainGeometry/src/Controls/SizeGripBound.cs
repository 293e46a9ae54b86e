/*
 * The resize box control. On template application it finds four corner grip points and tags each
 * with its corner type and this box. It nudges each corner outward by half its own size and links
 * it to its diagonally opposite corner as DingPoint and to its two adjacent corners as
 * OtherPoints. Location positions the box on the Canvas, and Bound combines that position with the
 * last measured size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    [TemplatePart(Name = "Part_LeftTop", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_RightTop", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_LeftBottom", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_RightBottom", Type = typeof(SizeGripPoint))]
    public class SizeGripBound : BaseSizeGripControl
    {
        private static readonly string PartLeftTop = "Part_LeftTop";
        private static readonly string PartRightTop = "Part_RightTop";
        private static readonly string PartLeftBottom = "Part_LeftBottom";
        private static readonly string PartRightBottom = "Part_RightBottom";

        public SizeGripPoint LeftTop { get; private set; }
        public SizeGripPoint RightTop { get; private set; }
        public SizeGripPoint LeftBottom { get; private set; }
        public SizeGripPoint RightBottom { get; private set; }

        /// <summary>
        /// IsHide and IsCenterPointShow default to false and are switched by SizeGrip's Show and
        /// OnlyShowRotatePoint.
        /// </summary>
        public static readonly DependencyProperty IsHideProperty = DependencyProperty.Register("IsHide", typeof(bool), typeof(SizeGripBound), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsCenterPointShowProperty = DependencyProperty.Register("IsCenterPointShow", typeof(bool), typeof(SizeGripBound), new UIPropertyMetadata(false));

        public Rect Bound
        {
            get
            {
                // Uses DesiredSize, so the value reflects the last measure pass and is empty
                // before the first measure.
                return new Rect(Location, DesiredSize);
            }
        }

        public bool IsInit { get; set; }

        public bool IsHide
        {
            get { return (bool)GetValue(IsHideProperty); }
            set { SetValue(IsHideProperty, value); }
        }

        public bool IsCenterPointShow
        {
            get { return (bool)GetValue(IsCenterPointShowProperty); }
            set { SetValue(IsCenterPointShowProperty, value); }
        }

        static SizeGripBound()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripBound), new FrameworkPropertyMetadata(typeof(SizeGripBound)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each corner is looked up only while its property is still null, so repeated template
            // applications keep the first instance.
            if (LeftTop == null)
            {
                LeftTop = Template.FindName(PartLeftTop, this) as SizeGripPoint;
                LeftTop.LocationType = SizeGripPointLocationType.LeftTop;
                LeftTop.SizeGripBound = this;

                double x = LeftTop.Width / 2;
                double y = LeftTop.Height / 2;
                // Moves the corner by half its Width and Height up and left. For example, a 10×10
                // LeftTop shifts by (-5,-5). The other corners flip the signs toward their own
                // sides.
                LeftTop.RenderTransform = new TranslateTransform() { X = -x, Y = -y };
            }

            if (LeftBottom == null)
            {
                LeftBottom = Template.FindName(PartLeftBottom, this) as SizeGripPoint;
                LeftBottom.LocationType = SizeGripPointLocationType.LeftBottom;
                LeftBottom.SizeGripBound = this;

                double x = LeftBottom.Width / 2;
                double y = LeftBottom.Height / 2;
                LeftBottom.RenderTransform = new TranslateTransform() { X = -x, Y = +y };
            }

            if (RightTop == null)
            {
                RightTop = Template.FindName(PartRightTop, this) as SizeGripPoint;
                RightTop.LocationType = SizeGripPointLocationType.RightTop;
                RightTop.SizeGripBound = this;

                double x = RightTop.Width / 2;
                double y = RightTop.Height / 2;
                RightTop.RenderTransform = new TranslateTransform() { X = +x, Y = -y };
            }

            if (RightBottom == null)
            {
                RightBottom = Template.FindName(PartRightBottom, this) as SizeGripPoint;
                RightBottom.LocationType = SizeGripPointLocationType.RightBottom;
                RightBottom.SizeGripBound = this;

                double x = RightBottom.Width / 2;
                double y = RightBottom.Height / 2;
                RightBottom.RenderTransform = new TranslateTransform() { X = +x, Y = +y };
            }

            // The DingPoint is always the diagonal opposite. The two OtherPoints are the corners
            // that share an edge with this one.
            LeftTop.DingPoint = RightBottom;
            LeftTop.OtherPoints.Add(LeftBottom);
            LeftTop.OtherPoints.Add(RightTop);

            RightBottom.DingPoint = LeftTop;
            RightBottom.OtherPoints.Add(LeftBottom);
            RightBottom.OtherPoints.Add(RightTop);

            LeftBottom.DingPoint = RightTop;
            LeftBottom.OtherPoints.Add(LeftTop);
            LeftBottom.OtherPoints.Add(RightBottom);

            RightTop.DingPoint = LeftBottom;
            RightTop.OtherPoints.Add(LeftTop);
            RightTop.OtherPoints.Add(RightBottom);
            // Set only after all four corners are linked.
            IsInit = true;
        }
    }
}
