/*
 * Starts DoubleAnimations on Opacity; BeginAnimation replaces any opacity animation already
 * running on the element.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CalmeRel
{
    /// <summary>
    /// Fades an element's opacity.
    /// </summary>
    public static class OpacityAnimation
    {
        /// <summary>
        /// The default HoldEnd fill keeps the element at the to value after the animation ends.
        /// </summary>
        public static void AnimateOpacity(this UIElement element, double from, double to, int milliseconds = 300)
        {
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(milliseconds)));
        }

        /// <summary>
        /// Starts from the element's present opacity.
        /// </summary>
        public static void AnimateOpacity(this UIElement element, double to, int milliseconds, FillBehavior fillBehavior)
        {
            // With FillBehavior.Stop, the opacity returns to its base value when the animation
            // ends.
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(to, TimeSpan.FromMilliseconds(milliseconds)) { FillBehavior = fillBehavior });
        }
    }
}
