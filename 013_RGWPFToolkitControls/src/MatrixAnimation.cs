using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RG.WPF.Toolkit
{
    /// <summary>
    /// 矩阵动画：在 From 和 To 之间逐项线性插值，可加缓动
    /// </summary>
    public class MatrixAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Matrix?), typeof(MatrixAnimation), new PropertyMetadata(null));

        public Matrix? From
        {
            get { return (Matrix?)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Matrix?), typeof(MatrixAnimation), new PropertyMetadata(null));

        public Matrix? To
        {
            get { return (Matrix?)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public static readonly DependencyProperty EasingFunctionProperty =
            DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(MatrixAnimation), new PropertyMetadata(null));

        public IEasingFunction EasingFunction
        {
            get { return (IEasingFunction)GetValue(EasingFunctionProperty); }
            set { SetValue(EasingFunctionProperty, value); }
        }

        public MatrixAnimation()
        {
        }

        public MatrixAnimation(Matrix from, Matrix to, Duration duration)
        {
            From = from;
            To = to;
            Duration = duration;
        }

        public override Type TargetPropertyType
        {
            get { return typeof(Matrix); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new MatrixAnimation();
        }

        /// <summary>
        /// A missing From or To is taken from the animated property's current value.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            if (animationClock.CurrentProgress == null)
                return defaultOriginValue;
            double progress = animationClock.CurrentProgress.Value;
            if (EasingFunction != null)
                progress = EasingFunction.Ease(progress);
            Matrix from = From ?? (Matrix)defaultOriginValue;
            Matrix to = To ?? (Matrix)defaultDestinationValue;
            return new Matrix(
                from.M11 + (to.M11 - from.M11) * progress,
                from.M12 + (to.M12 - from.M12) * progress,
                from.M21 + (to.M21 - from.M21) * progress,
                from.M22 + (to.M22 - from.M22) * progress,
                from.OffsetX + (to.OffsetX - from.OffsetX) * progress,
                from.OffsetY + (to.OffsetY - from.OffsetY) * progress);
        }
    }
}
