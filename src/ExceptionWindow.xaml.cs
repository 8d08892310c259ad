using System;
using System.Windows;

namespace CalmeRel
{
    /// <summary>
    /// Shows an unhandled exception (an ExceptionWindowVM as DataContext). Closing it shuts the
    /// application down.
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        public ExceptionWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
