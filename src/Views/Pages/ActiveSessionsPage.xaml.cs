using CalmeRel.Controllers;
using CalmeRel.Models.API;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Lists the account's active sessions, each of which can be terminated, and goes back to the
    /// profile page it was opened from.
    /// </summary>
    public partial class ActiveSessionsPage : UserControl
    {
        private readonly IApiController _apiController;
        private readonly ProfilePage _profilePage;

        public ObservableCollection<ActiveSession> SessionItems { get; }

        /// <summary>
        /// A null list, as handed over after a failed request, shows as an empty list.
        /// </summary>
        public ActiveSessionsPage(ProfilePage profilePage, List<ActiveSession> sessions)
        {
            _profilePage = profilePage;
            _apiController = App.ServiceProvider.GetService<IApiController>();
            SessionItems = new ObservableCollection<ActiveSession>(sessions ?? new List<ActiveSession>());

            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// The session is removed from the list only when the reply has no error; the button stays
        /// disabled while the request runs.
        /// </summary>
        private async void BtnTerminate_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var session = (ActiveSession)button.DataContext;

            button.IsEnabled = false;
            var response = await _apiController.Terminate(session.Id.ToString());
            button.IsEnabled = true;

            if (response.Error == null)
                SessionItems.Remove(session);
        }

        private async void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.SlideViewAsync(_profilePage, true);
        }
    }
}
