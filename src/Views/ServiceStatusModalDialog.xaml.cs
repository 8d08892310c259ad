/*
 * A modal dialog that shows a ServiceInfo's description as Markdown. The markdown viewer is set up
 * with Markdig's supported extensions and centered text, and the OK button closes the dialog.
 */
using Markdig;
using Markdig.Wpf;
using CalmeRel.Models.API;
using CalmeRel.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for ServiceStatusModalDialog.xaml
    /// </summary>
    public partial class ServiceStatusModalDialog : Controls.ModalDialog, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public String Message { get; set; }
        public ServiceInfo ServiceInfo { get; set; }
        private List<Button> _buttons = new List<Button>();

        private DialogTypes _dialogType;
        public ServiceStatusModalDialog(ServiceInfo serviceInfo)
        {
            // ServiceInfo is assigned before InitializeComponent, so it is already set when the
            // XAML bindings resolve.
            ServiceInfo = serviceInfo;
            InitializeComponent();
            // Soft line breaks render as hard breaks, so each single newline in the description
            // starts a new visual line.
            Viewer.Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().UseSoftlineBreakAsHardlineBreak().Build();
            Viewer.Document.TextAlignment = TextAlignment.Center;
            // Markdown binds to ServiceInfo.Description through this DataContext. ServiceInfo raises
            // no change notification, so values assigned after this are not shown.
            DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
