/*
 * Plays a looping loading animation by swapping an image's source through 14 frames. On load it
 * starts a 60 ms System.Timers.Timer and fetches the frames from resources. Each tick runs off the
 * UI thread and queues a step onto the dispatcher that advances the frame counter and shows that
 * frame. StopAnimation must be called to end it: it aborts the last queued step, unhooks and
 * disposes the timer, and empties the frame list, which makes any later queued step do nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CalmeRel.Views.UserControls
{
    public partial class ConnectionLoadingUserControl : UserControl
    {
        private System.Timers.Timer? timer;
        private List<BitmapImage> bitmapImages = new List<BitmapImage>();
		/// <summary>
		/// One-based frame number; it is advanced before display, so the first tick shows frame 2
		/// and frame 1 appears only after wrapping.
		/// </summary>
		private int currentImageNumber = 1;
        private int totalImageNumbers = 14;
        /// <summary>
        /// Holds only the most recently queued step, so StopAnimation can abort that one.
        /// </summary>
        System.Windows.Threading.DispatcherOperation? dispatcherOperation;

        public ConnectionLoadingUserControl()
        {
            InitializeComponent();
        }

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            timer = new System.Timers.Timer();
            timer.Interval = 60;
            timer.Elapsed += Timer_Elapsed;
            // Ticks queue their work onto this same UI thread, which is still busy in this
            // handler, so the frame list is filled before any tick runs.
            timer.Start();

            for (int i = 1; i <= totalImageNumbers; i++)
            {
				// FindResource throws if any of the keys numbered 1 to totalImageNumbers is
				// missing.
				var bitmapImage = (BitmapImage)this.FindResource(string.Format("Image_ChitaLoadingFrame{0}", i));
				bitmapImages.Add(bitmapImage);
            }
		}

        public void StopAnimation()
        {
          if (timer != null) {
                if (dispatcherOperation != null)
                {
                    dispatcherOperation.Abort();
                }
                timer.Elapsed -= Timer_Elapsed;
				timer.Stop();
                timer.Enabled = false;
                timer.Dispose();
                timer = null;
                // Emptying the list is what makes steps already queued before Abort exit early.
                bitmapImages.Clear();
            }
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                dispatcherOperation = this.Dispatcher.BeginInvoke(() =>
                {
                    if (bitmapImages.Count == 0)
                        return;

                    // Wraps from the last frame back to the first: at 14 the number becomes 1 and
                    // index 0 is shown; otherwise 5 becomes 6 and index 5 is shown.
                    if (currentImageNumber == totalImageNumbers)
                    {
                        currentImageNumber = 1;
                    }
                    else
                    {
                        currentImageNumber++;
                    }
                    var index = currentImageNumber - 1;
                    imgAnimation.Source = bitmapImages[index];
                });
            }
            catch (TaskCanceledException)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Dispose();
                }
            }
        }
	}
}
