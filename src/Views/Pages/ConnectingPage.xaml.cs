/*
 * Shows a connection attempt in progress, with the service name, country and city of the chosen
 * server. It lets the user cancel, and switches to a canceling state when the connection service
 * reports Canceling. It subscribes to progress events in the constructor and unsubscribes on
 * Unload.
 */
using CalmeRel.Libraries.Services;
using Microsoft.Extensions.DependencyInjection;

using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages;

/// <summary>
/// Interaction logic for ConnectingPage.xaml
/// </summary>
public partial class ConnectingPage : UserControl
{
    IConnectionService _connectionService;
    public ConnectingPage()
    {
        _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;
        _connectionService.OnProgressChanged += ConnectionService_OnProgressChanged;

        ServiceName = _connectionService.Service.Info.DisplayName;
        CountryCode = _connectionService.Server.CountryCode;
        var lang = LanguageManager.CurrentLanguage.LanguageName;

        // Persian is the only language that picks the Persian city name; every other language gets
        // the English one.
        CityName = lang == Languages.Persian ? _connectionService.Server.CityPersianName : _connectionService.Server.CityEnglishName;

        // The bound properties are set before the layout loads and DataContext is assigned; they
        // raise no change notifications.
        InitializeComponent();
        DataContext = this;

        if (!_connectionService.Service.SupportsCancellation)
            BtnCancel.Disable();
    }

    private void ConnectionService_OnProgressChanged(ConnectionProgress connectionProgress)
    {
        if (connectionProgress == ConnectionProgress.Canceling)
        {
            // A resource reference is used instead of a literal string, so the text follows the
            // active language resources.
            TxtStatus.SetResourceReference(TextBlock.TextProperty, "CancelingConnection");
            BtnCancel.Disable();
        }
    }

    #region Events
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        LoadingControl.StopAnimation();
        _connectionService.OnProgressChanged -= ConnectionService_OnProgressChanged;
    }
    public string ServiceName { get; set; }
    public string CountryCode { get; set; }
    public string CityName { get; set; }
    #endregion

    /// <summary>
    /// Also disabled once canceling starts, via the progress handler.
    /// </summary>
    private async void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        await _connectionService.CancelAsync(CancelReason.UserAction);
    }
}
