// Stand-in for Telerik UI for WPF's transition effects used with RadTransitionControl: a fade, and a
// slide in SlideDirection that may also zoom and fade.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Telerik.Windows.Controls.TransitionEffects
{
    public abstract class TransitionProvider
    {
        public abstract void Animate(FrameworkElement content, double width, Duration duration, IEasingFunction easing);

        protected static void Run(UIElement target, DependencyProperty property, double from, Duration duration, IEasingFunction easing, double to = 1)
        {
            target.BeginAnimation(property, new DoubleAnimation(from, to, duration) { EasingFunction = easing });
        }
    }

    public class FadeTransition : TransitionProvider
    {
        public override void Animate(FrameworkElement content, double width, Duration duration, IEasingFunction easing)
        {
            Run(content, UIElement.OpacityProperty, 0, duration, easing);
        }
    }

    public class SlideAndZoomTransition : TransitionProvider
    {
        public double MinZoom { get; set; } = 0.5;

        public double MinAlpha { get; set; } = 0.5;

        /// <summary>Share of the width, from 0 to 1, at which the new content starts.</summary>
        public double StartSlideAt { get; set; }

        public FlowDirection SlideDirection { get; set; } = FlowDirection.RightToLeft;

        public override void Animate(FrameworkElement content, double width, Duration duration, IEasingFunction easing)
        {
            // RightToLeft moves the content in from the right edge, LeftToRight from the left.
            double offset = width * (1 - StartSlideAt) * (SlideDirection == FlowDirection.RightToLeft ? 1 : -1);
            var slide = new TranslateTransform();
            var zoom = new ScaleTransform();
            content.RenderTransformOrigin = new Point(0.5, 0.5);
            content.RenderTransform = new TransformGroup { Children = { zoom, slide } };

            slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(offset, 0, duration) { EasingFunction = easing });
            zoom.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(MinZoom, 1, duration) { EasingFunction = easing });
            zoom.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(MinZoom, 1, duration) { EasingFunction = easing });
            Run(content, UIElement.OpacityProperty, MinAlpha, duration, easing);
        }
    }
}
