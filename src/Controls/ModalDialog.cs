/*
 * A user control that slides in from below by animating its bottom margin. It shows itself as soon
 * as it loads and slides back down when hidden or closed. Closing raises OnClosing before the
 * slide and OnClosed after it; hiding raises OnHidden after it. ModalDialogHost listens to these
 * events and reads CloseOnClickAway and IsForce to run its queue. ShowDialogAsync hands the dialog
 * to the main window's host and blurs the page behind it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Effects;

namespace CalmeRel.Controls
{
    public class ModalDialog : UserControl
    {
        public Guid ID { get; set; }
        private Border Frame { get; set; }

        public bool IsClosed { get; private set; }
        public bool IsHidden { get; private set; }

        public event Action<ModalDialog> OnClosed;
        public event Action<ModalDialog> OnClosing;
        public event Action<ModalDialog> OnHidden;

        static ModalDialog()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalDialog), new FrameworkPropertyMetadata(typeof(ModalDialog)));
        }

        // Use these properties to control the behavior of the modal dialogs.
        public bool CloseOnClickAway { get; set; } = true;
        public bool IsForce { get; set; } = false;

        public ModalDialog(bool closeOnClickAway = true, bool isForce = false)
        {
            this.CloseOnClickAway = closeOnClickAway;
            this.IsForce = isForce;
            Init();
        }

        public ModalDialog()
        {
            Init();
        }

        private void Init()
        {
            // Making the dialog its own DataContext lets its template and content bind straight to
            // its properties.
            DataContext = this;
            Loaded += ModalDialog_Loaded;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            // Starts the dialog below its resting place by its own height: a 300-pixel-tall dialog
            // gets a bottom margin of -300, and SlideUpAsync then animates it to 0.
            Margin = new Thickness() { Bottom = -this.ActualHeight };
            Show();
        }

        public async Task CloseAsync()
        {
            // IsClosed is set before the first await, so a second call during the slide-down
            // returns at once. Both events fire once per dialog. Hit testing is switched off so
            // the closing dialog takes no clicks.
            if (IsClosed)
                return;
            IsHitTestVisible = false;
            this.IsClosed = true;
            OnClosing?.Invoke(this);
            await SlideDownAsync();
            OnClosed?.Invoke(this);
        }

        private async Task SlideUpAsync()
        {
            var tcs = new TaskCompletionSource<bool>();
            // With FillBehavior.Stop the animated value is dropped when the animation ends. The
            // Completed handler therefore writes the final margin as the local value, or the
            // dialog would jump back to where it started.
            var animation = new ThicknessAnimation(new Thickness() { Bottom = 0 }, TimeSpan.FromMilliseconds(500), FillBehavior.Stop);
            animation.EasingFunction = new SineEase();
            animation.Completed += (s, a) =>
            {
                Margin = new Thickness() { Bottom = 0 };
                tcs.SetResult(true);
            };
            BeginAnimation(MarginProperty, animation);
            await tcs.Task;
        }

        private async Task SlideDownAsync()
        {
            var tcs = new TaskCompletionSource<bool>();
            // The target is taken from ActualHeight when the animation is built, so the dialog
            // slides exactly its current height out of view.
            var animation = new ThicknessAnimation(new Thickness() { Bottom = -this.ActualHeight }, TimeSpan.FromMilliseconds(500), FillBehavior.Stop);
            animation.EasingFunction = new SineEase();
            animation.Completed += (s, a) =>
            {
                // The final margin and the task's completion are queued on the dispatcher at
                // Render priority rather than done inside Completed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Margin = new Thickness() { Bottom = -this.ActualHeight };
                    tcs.SetResult(true);
                }), System.Windows.Threading.DispatcherPriority.Render);
            };
            // Awaiting the queued call means the animation has been started before this method
            // goes on to wait for its end.
            await this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BeginAnimation(MarginProperty, animation);
            }), System.Windows.Threading.DispatcherPriority.Render);
            await tcs.Task;
        }

        /// <summary>
        /// Fire-and-forget wrapper: it disables the dialog, then runs CloseAsync, and callers
        /// cannot await it.
        /// </summary>
        public async void Close()
        {
            this.IsEnabled = false;
            await CloseAsync();
        }

        public async Task HideAsync()
        {
            // Hiding leaves IsClosed false, so a hidden dialog can slide back up through
            // ShowAsync; the host checks IsHidden for that.
            this.IsHidden = true;
            await SlideDownAsync();
            OnHidden?.Invoke(this);
        }

        public async void Hide()
        {
            await HideAsync();
        }

        public async Task ShowAsync()
        {
            this.IsHidden = false;
            await SlideUpAsync();
        }

        public async void Show()
        {
            await ShowAsync();
        }

        /// <summary>
        /// Shows the dialog in the main window's dialog host and completes when it starts closing.
        /// With hideLastDialog the dialog takes over from the one on screen, which comes back once
        /// this one closes; without it, it waits in the queue behind that one. The page behind is
        /// blurred until the last dialog has closed.
        /// </summary>
        public Task ShowDialogAsync(bool showBlurredBackground = true, bool dialogCanBeClosed = true, bool hideLastDialog = true)
        {
            var host = MainWindow.Instance.DialogHost;
            var navigator = MainWindow.Instance.Navigator;

            // These override whatever the constructor set: dialogCanBeClosed becomes
            // CloseOnClickAway and hideLastDialog becomes IsForce.
            CloseOnClickAway = dialogCanBeClosed;
            IsForce = hideLastDialog;
            if (showBlurredBackground)
                navigator.Effect = new BlurEffect();

            // The host's task completes when this dialog raises OnClosing, not when it has
            // finished sliding away.
            var shown = host.ShowAsync(this);
            // Added after host.ShowAsync subscribed its own OnClosed handler. It therefore runs
            // after the host has removed this dialog from the queue, and the blur is cleared only
            // if nothing is left.
            OnClosed += dialog =>
            {
                if (!host.Queue.Any())
                    navigator.Effect = null;
            };
            return shown;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Frame = GetTemplateChild("PART_Frame") as Border;
        }
    }
}
