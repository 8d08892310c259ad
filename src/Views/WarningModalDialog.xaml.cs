/*
 * A modal warning dialog with a title, a Markdown message and caller-defined buttons. The message
 * is looked up as a resource key first and used as literal text if no resource is found. The title
 * is always a resource reference. Buttons must be added through AddButton before the dialog loads.
 * On Loaded, a default "OkINoticed" button is supplied if none were added. Every button runs its
 * optional callback once and then closes the dialog.
 */
using Markdig;
using Markdig.Wpf;
using CalmeRel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for WarningModalDialog.xaml
    /// </summary>
    public partial class WarningModalDialog : Controls.ModalDialog, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public String Message { get; set; }
        private List<Button> _buttons = new List<Button>();

        private DialogTypes _dialogType;
        public WarningModalDialog(DialogTypes dialogType, string title, string message)
        {
            _dialogType = dialogType;
            // The lookup runs before InitializeComponent, so resources declared in this dialog's
            // own XAML are not yet visible to it.
            var messageResource = TryFindResource(message);
            if (messageResource != null)
            {
                // The cast assumes a resource found under the message key is a string.
                this.Message = (String)messageResource;
            }
            else
            {
                this.Message = message;
            }

            InitializeComponent();
            Viewer.Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().UseSoftlineBreakAsHardlineBreak().Build();
            Viewer.Document.TextAlignment = TextAlignment.Center;

            // The title must be a resource key, and the dynamic reference updates the text if that
            // resource is replaced, for example after a language change.
            TxtTitle.SetResourceReference(TextBlock.TextProperty, title);
            DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Only buttons added before Loaded are placed in PanelButtons, and buttons added later
            // are kept in _buttons but never shown.
            if (!this._buttons.Any())
            {
                this.AddButton(DialogButtonTypes.Secondary, "OkINoticed");
            }

            foreach (var button in _buttons)
            {
                PanelButtons.Children.Add(button);
            }
          
            var gif = Application.Current.FindResource($"Gif{_dialogType}") as System.Windows.Media.Imaging.BitmapImage;
        }

        public void AddButton(DialogButtonTypes buttonType, string text, Action onClicked = null)
        {
            Button button = new Button();
            // If the text names an application resource, the content becomes a dynamic reference
            // that follows resource changes; otherwise the text is shown as is.
            var buttonResource = Application.Current.TryFindResource(text);
            if (buttonResource != null)
                button.SetResourceReference(ContentProperty, text);
            else
                button.Content = text;

            // Button types not matched below keep the default button brushes.
            switch (buttonType)
            {
                case DialogButtonTypes.Primary:
                    button.SetResourceReference(BackgroundProperty, "ThemeLoginButtonBackground");
                    button.Foreground = Brushes.White;
                    break;

                case DialogButtonTypes.Secondary:
                    button.SetResourceReference(BackgroundProperty, "ColorBorder2");
                    button.SetResourceReference(ForegroundProperty, "ColorText2");
                    break;

                case DialogButtonTypes.Link:
                    button.SetResourceReference(BackgroundProperty, "ColorGreenLight");
                    button.SetResourceReference(ForegroundProperty, "ColorGreen");
                    break;
            }

            // The handler is declared as null first so the lambda can refer to itself when it
            // unsubscribes.
            RoutedEventHandler onClickedEventHandler = null;
            onClickedEventHandler = (s, e) =>
            {
                // Detaching before running the callback means a second quick click cannot run the
                // callback again.
                button.Click -= onClickedEventHandler; // One time run
                onClicked?.Invoke();
                // The callback runs before Close, so it executes while the dialog is still open.
                Close();
            };
            button.Click += onClickedEventHandler;

            _buttons.Add(button);
        }

        private void Viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
