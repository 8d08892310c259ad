/*
 * Shows a software update's release notes as Markdown and, on request, downloads the installer
 * into a temp subfolder, runs it and shuts the application down. The download flow drives the UI
 * through bindable flags: IsDownloading switches IsIdle and the cancel button together, and the
 * downloader's progress events feed DownloadProgressPercentage. When the download throws, the
 * dialog closes with DialogResult set to ErrorOccurred and the exception kept in Error, so the
 * caller can read both afterwards; the cancel button sets Canceled instead.
 */
using Markdig;
using Markdig.Wpf;
using CalmeRel.Controls;
using CalmeRel.Libraries;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for SoftwareUpdateModalDialog.xaml
    /// </summary>
    public partial class SoftwareUpdateModalDialog : ModalDialog, INotifyPropertyChanged
    {
        private readonly IUserManagerService _userManagerService;

        private int _downloadProgressPercentage = 0;
        private bool _isDownloading = false;
        private bool _isCancelButtonVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public SoftwareUpdate SoftwareUpdate { get; set; }
        /// <summary>
        /// Set only on the cancel and error paths; after a successful download the application
        /// exits rather than returning a result.
        /// </summary>
        public SoftwareUpdateDialogResult DialogResult { get; private set; }

        public Exception Error { get; private set; }

        public int DownloadProgressPercentage
        {
            get => this._downloadProgressPercentage;
            set
            {
                this._downloadProgressPercentage = value;
                RaisePropertyChanged(nameof(DownloadProgressPercentage));
            }
        }

        /// <summary>
        /// Setting this also sets IsIdle to the opposite value and copies IsIdle to
        /// IsCancelButtonVisible; IsIdle is a plain auto-property, so its change notification is
        /// raised here by hand.
        /// </summary>
        public bool IsDownloading
        {
            get => this._isDownloading;
            set
            {
                this._isDownloading = value;
                this.IsIdle = !this._isDownloading;
                this.IsCancelButtonVisible = this.IsIdle;

                RaisePropertyChanged(nameof(IsDownloading));
                RaisePropertyChanged(nameof(IsIdle));
            }
        }

        public bool IsCancelButtonVisible
        {
            get => _isCancelButtonVisible;
            set
            {
                // An unchanged value returns early, so no notification is raised.
                if (_isCancelButtonVisible == value)
                {
                    return;
                }

                _isCancelButtonVisible = value;
                RaisePropertyChanged(nameof(IsCancelButtonVisible));
            }
        }


        public bool IsIdle { get; set; } = true;

        public SoftwareUpdateModalDialog(SoftwareUpdate softwareUpdate)
        {
            this.SoftwareUpdate = softwareUpdate;

            // A forced update hides the cancel button before the view is built and bound.
            if (this.SoftwareUpdate.IsForceUpdate)
                this.IsCancelButtonVisible = false;

            this._userManagerService = App.ServiceProvider.GetService<IUserManagerService>();

            InitializeComponent();

            // Viewer exists only after InitializeComponent, so the pipeline is set here; soft line
            // breaks become hard breaks, so single newlines in the notes show as new lines.
            this.Viewer.Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().UseSoftlineBreakAsHardlineBreak().Build();

            this.DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private async void BtnDownloadInstall_Click(object sender, RoutedEventArgs e)
        {
            await DownloadAndInstallAsync();
        }

        private async Task DownloadAndInstallAsync()
        {
            this.IsDownloading = true;
            this.IsCancelButtonVisible = false;

            this.Cursor = Cursors.Wait;

            var destinationFolder = Path.Combine(Path.GetTempPath(), "CalmeRel Downloads\\");
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);

            // The saved file name is the last segment of the URL path, so a URL path ending in
            // setup.exe is saved as setup.exe in the temp folder; any older copy there is deleted
            // first.
            var updateUri = new Uri(this.SoftwareUpdate.Url);
            var updateFileName = Path.GetFileName(updateUri.LocalPath);
            var downloadFilePath = Path.Combine(destinationFolder, updateFileName);

            if (File.Exists(downloadFilePath))
                File.Delete(downloadFilePath);

            var downloader = new Downloader();
            downloader.ProgressChanged += Downloader_ProgressChanged;

            try
            {
                // Any exception from the download ends the flow in the catch, so the installer is
                // started only after StartDownload finishes without throwing.
                await downloader.StartDownload(updateUri.ToString(), downloadFilePath);
            }
            catch (Exception ex)
            {
                this.DialogResult = SoftwareUpdateDialogResult.ErrorOccurred;
                this.Error = ex;
                this.Close();
                return;
            }


            // The downloaded file is launched with a fixed argument, then the main window is
            // disabled and the application is asked to exit.
            var startInfo = new System.Diagnostics.ProcessStartInfo { FileName = downloadFilePath, Arguments = "/qb" };
            var setupProcess = new System.Diagnostics.Process { StartInfo = startInfo };

            setupProcess.Start();

            MainWindow.Instance.Disable();

            await MainWindow.Instance.ExitAsync();
        }

        private void Downloader_ProgressChanged(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
        {
            // Missing or zero percentages are ignored so the bound value never drops back to 0;
            // otherwise the value is rounded, e.g. 42.6 becomes 43.
            if (!progressPercentage.HasValue || progressPercentage.Value == 0.0)
                return;

            this.DownloadProgressPercentage = Convert.ToInt32(Math.Round(progressPercentage.Value));
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = SoftwareUpdateDialogResult.Canceled;
            Close();
        }

        private void Viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps the Markdown viewer from consuming it, and the
            // copy raised on Scroller makes the outer scroll area move instead.
            e.Handled = true;

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;

            Scroller.RaiseEvent(eventArg);
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
