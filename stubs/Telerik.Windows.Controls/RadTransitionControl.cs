// Stand-in for Telerik UI for WPF's RadTransitionControl (not served by any registry): a ContentControl
// that brings each new content in with the chosen transition over Duration, eased by Easing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.TransitionEffects;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadTransitionControl : ContentControl
    {
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(300);

        public TransitionProvider Transition { get; set; }

        public IEasingFunction Easing { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is FrameworkElement element && Transition != null)
                Transition.Animate(element, ActualWidth, new Duration(Duration), Easing);
        }
    }
}
