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
        static bool _alreadyReported;

        public override void OnUnhandledException(Exception e)
        {
            // There can be multiple exception being thrown at the same time.
            // We want the first exception alone to be reported by the user because
            // mostly the latest exception will only be there because of the first one.
            if (_alreadyReported)
                return;

            // Set before logging, so an exception thrown while writing the log is not handled
            // again.
            _alreadyReported = true;

            string innerMessages = e.GetAllMessages();

            // Plain concatenation: WorkingDirectory must end with a separator, for example
            // "C:\App\" gives "C:\App\Errors.txt".
            string errorLogPath = $"{Config.WorkingDirectory}Errors.txt";

            if (!File.Exists(errorLogPath))
            {
                File.Create(errorLogPath).Dispose();
            }

            using (StreamWriter writer = File.AppendText(errorLogPath))
            {
                writer.WriteLine("===========Start(" + DateTime.Now.ToString() + ")============= ");

                writer.WriteLine($"{e}\n\n{innerMessages}");

                writer.WriteLine("===========End=============");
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
