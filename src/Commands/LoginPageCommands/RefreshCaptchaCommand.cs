/*
 * Requests a new captcha session while a refresh animation spins, then reports the result through
 * OnError or OnExecuted. The API controller comes from the application's service provider, not
 * from the constructor. Each run starts or resumes the storyboard, awaits the request, and then
 * pauses the storyboard, so the next run continues from the paused point.
 */
using CalmeRel.Controllers;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CalmeRel.Commands.LoginPageCommands
{
    public class RefreshCaptchaCommand : ICommand
    {
        private readonly IApiController _apiController;

        public event EventHandler CanExecuteChanged;

        public event Action<CaptchaSession> OnExecuted;

        public event Action<Exception> OnError;

        private Storyboard _refreshSpinAnimation;

        /// <summary>
        /// Storyboard.Begin restarts from the beginning, so it is called only on the first run;
        /// every later run calls Resume instead.
        /// </summary>
        private bool _refreshSpinAnimationAlreadyBegun = false;

        public RefreshCaptchaCommand(Storyboard refreshSpinAnimation)
        {
            _refreshSpinAnimation = refreshSpinAnimation;

            _apiController = App.ServiceProvider.GetService<IApiController>();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            if (!_refreshSpinAnimationAlreadyBegun)
            {
                _refreshSpinAnimation.Begin();
                _refreshSpinAnimationAlreadyBegun = true;
            }
            else
                _refreshSpinAnimation.Resume();

            await RequestCaptchaAsync();

            // Runs after both success and error, because RequestCaptchaAsync returns normally in
            // both cases.
            _refreshSpinAnimation.Pause();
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
