/*
 * Asks the API controller for a captcha session and reports the outcome through events instead of
 * a return value. Execute starts the request and is not awaited by its caller. An error in the
 * response raises OnError and stops; otherwise OnExecuted receives the session. CanExecute always
 * returns true, and CanExecuteChanged is never raised.
 */
using CalmeRel.Controllers;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models.API;
using System;
using System.Windows.Input;

namespace CalmeRel.Commands.LoginPageCommands
{
    public class FreeTrialAccountCommand : ICommand
    {
        private readonly IApiController _apiController;

        public event EventHandler CanExecuteChanged;

        public event Action<CaptchaSession> OnExecuted;

        public event Action<Exception> OnError;

        public FreeTrialAccountCommand(IApiController apiController)
        {
            _apiController = apiController;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            await RequestCaptchaAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Requests the captcha data to get a free trial account.
        /// </summary>
        private async System.Threading.Tasks.Task RequestCaptchaAsync()
        {
            var result = await _apiController.RequestCaptchaAsync();

            if (result.Error != null)
            {
                OnError?.Invoke(result.Error);
                return;
            }

            OnExecuted?.Invoke(result.Result);
        }
    }
}
