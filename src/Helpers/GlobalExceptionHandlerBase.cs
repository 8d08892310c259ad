using System;
using System.Threading.Tasks;
using System.Windows;

namespace CalmeRel.Helpers
{
    /// <summary>
    /// Sends every unhandled exception of the app domain, the dispatcher and unobserved tasks to
    /// OnUnhandledException. Create it once the Application exists.
    /// </summary>
    public abstract class GlobalExceptionHandlerBase
    {
        protected GlobalExceptionHandlerBase()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => OnUnhandledException((Exception)e.ExceptionObject);
            Application.Current.DispatcherUnhandledException += (sender, e) =>
            {
                e.Handled = true;
                OnUnhandledException(e.Exception);
            };
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                e.SetObserved();
                OnUnhandledException(e.Exception);
            };
        }

        public abstract void OnUnhandledException(Exception e);
    }
}
