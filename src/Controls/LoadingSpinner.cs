/*
 * A templated control that loops two storyboards while IsLoading is true. Both storyboards come
 * from the resources of the template's element named "Ellipse". IsLoading changes start or stop
 * them once the control is loaded; before that, OnApplyTemplate starts them if IsLoading is
 * already true. Diameter, Thickness, Color and BackgroundColor are plain dependency properties
 * with defaults and no change callbacks here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalmeRel.Controls
{
    public class LoadingSpinner : Control
    {
        /// <summary>
        /// Defaults to false; every change runs OnIsLoadingChanged.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading),
                                        typeof(bool),
                                        typeof(LoadingSpinner),
                                        new PropertyMetadata(false, OnIsLoadingChanged));
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.Register(nameof(Diameter),
                                        typeof(double),
                                        typeof(LoadingSpinner),
                                        new PropertyMetadata(100.0));
        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(nameof(Thickness),
                                        typeof(double),
                                        typeof(LoadingSpinner),
                                        new PropertyMetadata(1.0));
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color),
                                        typeof(Brush),
                                        typeof(LoadingSpinner),
                                        new PropertyMetadata(Brushes.Black));
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(nameof(BackgroundColor),
                                        typeof(Brush),
                                        typeof(LoadingSpinner),
                                        new PropertyMetadata(Brushes.Transparent));
        public Brush BackgroundColor
        {
            get { return (Brush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        /// <summary>
        /// Makes WPF use the default style keyed by this type, which supplies the template holding
        /// the "Ellipse" element.
        /// </summary>
        static LoadingSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingSpinner), new FrameworkPropertyMetadata(typeof(LoadingSpinner)));
        }

        private static void OnIsLoadingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            LoadingSpinner spinner = (LoadingSpinner)depObj;
            // Changes made before the control is loaded are ignored here. OnApplyTemplate covers
            // the case where IsLoading is already true when the template is applied.
            if (!spinner.IsLoaded)
                return;
            bool isLoading = (bool)e.NewValue;
            if (isLoading)
                spinner.StartAnimation();
            else
                spinner.StopAnimation();
        }

        private Storyboard _arcStoryboard;
        private Storyboard _angleRotationStoryboard;

        private void StartAnimation()
        {
            // Forces the template to be applied, which fills both storyboard fields through
            // OnApplyTemplate, before they are used. A second ApplyTemplate on an applied template
            // does nothing, so this does not recurse.
            ApplyTemplate();
            UpdateLayout();
            // Set before Begin so each storyboard loops until StopAnimation resets it.
            _arcStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _arcStoryboard.Begin();
            _angleRotationStoryboard.RepeatBehavior = RepeatBehavior.Forever;
            _angleRotationStoryboard.Begin();
        }

        private void StopAnimation()
        {
            // Repeat count goes back to zero and Stop removes the storyboards' effect, returning
            // the animated properties to their base values.
            _arcStoryboard.RepeatBehavior = new RepeatBehavior(0);
            _arcStoryboard.Stop();
            _angleRotationStoryboard.RepeatBehavior = new RepeatBehavior(0);
            _angleRotationStoryboard.Stop();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain an Ellipse named "Ellipse" whose resources hold both
            // storyboards, or the lookups below fail.
            System.Windows.Shapes.Ellipse ellipse = GetTemplateChild("Ellipse") as System.Windows.Shapes.Ellipse;
            _arcStoryboard = (Storyboard)ellipse.Resources["ArcStoryboard"];
            _angleRotationStoryboard = (Storyboard)ellipse.Resources["AngleRotationStoryboard"];
            if (this.IsLoading)
                StartAnimation();
        }
    }
}
