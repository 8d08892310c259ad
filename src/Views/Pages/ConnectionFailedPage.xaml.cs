/*
 * Shows a page after a connection attempt fails. The constructor copies the error text, the
 * connection service's display name, the server country code and a city name into plain
 * properties, builds the Markdown viewer pipeline, and binds the page to itself. The reconnect
 * button asks the shared connection service to connect again, and the close button fades back to
 * the home page instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Utils;
using Microsoft.Extensions.DependencyInjection;
using Markdig;
using Markdig.Wpf;

namespace CalmeRel.Views.Pages
{
  public partial class ConnectionFailedPage : UserControl
  {
        private readonly IConnectionService _connectionService;
        public string ServiceName { get; set; }
        public string CountryCode { get; set; }
        public string CityName { get; set; }
        public string ErrorMessage { get; set; }


        public ConnectionFailedPage(string errorMessage)
        {
            ErrorMessage = errorMessage;
            // The `!` only silences the null warning, so if no IConnectionService is registered
            // the next line throws NullReferenceException.
            _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;

            ServiceName = _connectionService.Service.Info.DisplayName;
            CountryCode = _connectionService.Server.CountryCode;
            var currentLanguage = LanguageManager.CurrentLanguage.LanguageName;
            // Only Persian picks the Persian city name; every other language, including any added
            // later, falls back to the English name.
            CityName = currentLanguage == Languages.Persian
                ? _connectionService.Server.CityPersianName
                : _connectionService.Server.CityEnglishName;
            InitializeComponent();

            // The pipeline is assigned after InitializeComponent because Viewer is created by it.
            Viewer.Pipeline = new Markdig.MarkdownPipelineBuilder()
                .UseSupportedExtensions() // this doesn't use advanced extensions which includes incompatible features with the viewer like code blocks and math expressions for now
                .UseSoftlineBreakAsHardlineBreak() //https://github.com/xoofx/markdig#activate-hard-links-for-newlines-linebreak-softlinebreak
                .Build();

            // The properties raise no change notification, so they must all be set before this
            // line for the bindings to show them.
            this.DataContext = this;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Viewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        
        private async void BtnReconnect_Click(object sender, RoutedEventArgs e)
        {
            // As an async void handler, nothing here catches an exception from ConnectAsync.
            await _connectionService.ConnectAsync();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Viewer.Document.TextAlignment = TextAlignment.Center;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.FadeView(HomePage.Instance);
        }
    }    
}
