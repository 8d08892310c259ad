using System;
using System.Windows;
using CalmeRel.Helpers;
using CalmeRel.Models.ViewModels;
using System.IO;

namespace CalmeRel.Libraries.Helpers
{
    class WindowExceptionHandler : GlobalExceptionHandlerBase
    {
        /// <summary>
        /// Static, so only the first exception of the whole process is logged and shown.
        /// </summary>
        static bool AlreadyReported;

        public override void OnUnhandledException(Exception e)
        {
            // There can be multiple exception being thrown at the same time.
            // We want the first exception alone to be reported by the user because
            // mostly the latest exception will only be there because of the first one.
            if (AlreadyReported)
                return;

            // Set before logging, so an exception thrown while writing the log is not handled
            // again.
            AlreadyReported = true;

            string innerMessages = e.GetAllMessages();

            // Plain concatenation: WorkingDirectory must end with a separator, for example
            // "C:\App\" gives "C:\App\Errors.txt".
            string errorLogPath = $"{Config.WorkingDirectory}Errors.txt";

            if (!File.Exists(errorLogPath))
            {
                File.Create(errorLogPath).Dispose();
            }

            using (StreamWriter w = File.AppendText(errorLogPath))
            {
                w.WriteLine("===========Start(" + DateTime.Now.ToString() + ")============= ");

                w.WriteLine($"{e}\n\n{innerMessages}");

                w.WriteLine("===========End=============");
            }

            // Queued on the UI thread. The main window exits before the exception window is shown.
            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                var exceptionWindow = new ExceptionWindow();

                if (MainWindow.Instance != null)
                    await MainWindow.Instance.ExitAsync();

                exceptionWindow.DataContext = new ExceptionWindowVM(e);
                exceptionWindow.Show();
            }));
        }
    }
}
