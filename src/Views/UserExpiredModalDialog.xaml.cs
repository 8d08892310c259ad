/*
 * Warns that the user's account has expired or is about to, and offers to open the plans page for
 * renewal or purchase. The constructor clamps the remaining days at zero, then builds the title
 * and message as inlines inside TxtTitle and TxtMessage. It picks expired or near-expiry resource
 * keys by whether the days have reached zero. Most text is attached by resource reference, so it
 * follows changes to the loaded resources, while the day count and unit are computed once. Both
 * plan buttons open PlansPage with the page that opened this dialog, then close the dialog.
 */
using CalmeRel.Controls;
using CalmeRel.Libraries.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for UserExpiredModalDialog.xaml
    /// </summary>
    public partial class UserExpiredModalDialog : ModalDialog, INotifyPropertyChanged
    {
        private readonly IUserManagerService _userManagerService;

        /// <summary>
        /// Passed on unchanged to PlansPage as its first argument.
        /// </summary>
        private UserControl _refererPage;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsTestAccount { get; set; }

        public int RemainingDays { get; set; }

        public UserExpiredModalDialog(int remainingDays, UserControl refererPage)
        {
            this._userManagerService = App.ServiceProvider.GetService<IUserManagerService>();

            this._refererPage = refererPage;

            // Negative input becomes 0, e.g. -3 gives 0, so every later check treats zero or less
            // as expired.
            this.RemainingDays = Math.Max(0, remainingDays);

            var account = this._userManagerService.Account;

            // Compares the account's group category id with 2; the result is exposed for binding.
            this.IsTestAccount = account.GroupCategory.Id == 2;

            InitializeComponent();

            // Both builders add inlines to TxtTitle and TxtMessage, which exist only after
            // InitializeComponent, so they must run after it.
            SetTitle();
            SetMessage();

            this.DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void SetTitle()
        {
            var isAccountExpired = this.RemainingDays <= 0;

            var lineTextTitle1 = new Run();
            var lineTextTitle2 = new Run();
            var lineTextTitle3 = new Run();

            // SetResourceReference keeps each run tied to its resource key, so its text updates
            // when that resource is replaced.
            lineTextTitle1.SetResourceReference(Run.TextProperty, isAccountExpired ? "YourAccountHasExpired1" : "YourAccountIsAboutToExpire1");
            lineTextTitle2.SetResourceReference(Run.TextProperty, isAccountExpired ? "YourAccountHasExpired2" : "YourAccountIsAboutToExpire2");
            // Only the middle title part gets the error-border color.
            lineTextTitle2.SetResourceReference(TextBlock.ForegroundProperty, "ColorTextBoxErrorBorder");

            this.TxtTitle.Inlines.Add(lineTextTitle1);
            this.TxtTitle.Inlines.Add(" ");

            this.TxtTitle.Inlines.Add(lineTextTitle2);
            this.TxtTitle.Inlines.Add(" ");

            var lineTextTitle3key = isAccountExpired ? "YourAccountHasExpired3" : "YourAccountIsAboutToExpire3";

            // The third part is optional: it is appended only when the application resources
            // define that key, so a title has two or three parts.
            bool hasTitle3key = Application.Current.TryFindResource(lineTextTitle3key) != null;
            if (hasTitle3key)
            {
                lineTextTitle3.SetResourceReference(Run.TextProperty, lineTextTitle3key);
                this.TxtTitle.Inlines.Add(lineTextTitle3);
            }
        }

        private void SetMessage()
        {
            var isAccountExpired = this.RemainingDays <= 0;
            if (isAccountExpired)
            {
                var run0 = new Run();
                run0.SetResourceReference(Run.TextProperty, "YourAccountHasExpiredMessage1");
                this.TxtMessage.Inlines.Add(run0);
                this.TxtMessage.Inlines.Add(" ");

                // Embedding a TextBlock lets this part take the semibold style; the -2 top margin
                // raises it slightly against the surrounding runs.
                var textBlock1 = new TextBlock();
                textBlock1.Style = (Style)FindResource("TextStyle14_Semibold");
                textBlock1.Margin = new Thickness(0, -2, 0, 0);
                textBlock1.SetResourceReference(TextBlock.TextProperty, "YourAccountHasExpiredMessage2");
                this.TxtMessage.Inlines.Add(textBlock1);
                this.TxtMessage.Inlines.Add(" ");

                var run2 = new Run();
                run2.SetResourceReference(Run.TextProperty, "YourAccountHasExpiredMessage3");
                this.TxtMessage.Inlines.Add(run2);
            }
            else
            {
                // Uses the singular key for one day and the plural otherwise, e.g. 1 gives Day and
                // 5 gives Days; FindResource reads the text once, so it does not follow later
                // resource changes.
                var daysString = this.RemainingDays == 1 || this.RemainingDays == 0 ? "Day" : "Days";
                var dayString = (string)FindResource(daysString);

                var run1 = new Run();
                run1.SetResourceReference(Run.TextProperty, "YourAccountIsAboutToExpireMessage1");
                this.TxtMessage.Inlines.Add(run1);
                this.TxtMessage.Inlines.Add(" ");

                var textBlock0 = new TextBlock();
                textBlock0.Text = $"{this.RemainingDays} {dayString}";
                textBlock0.Style = (Style)FindResource("TextStyle14_Semibold");
                textBlock0.Margin = new Thickness(0, -2, 0, 0);

                // For Persian, an extra space goes on each side of the day count.
                if (LanguageManager.CurrentLanguage.LanguageName == Languages.Persian)
                    this.TxtMessage.Inlines.Add(" ");

                this.TxtMessage.Inlines.Add(textBlock0);

                if (LanguageManager.CurrentLanguage.LanguageName == Languages.Persian)
                    this.TxtMessage.Inlines.Add(" ");

                var run2 = new Run();
                run2.SetResourceReference(Run.TextProperty, "YourAccountIsAboutToExpireMessage2");
                this.TxtMessage.Inlines.Add(run2);
                this.TxtMessage.Inlines.Add(" ");

                var run3 = new Run();
                run3.SetResourceReference(Run.TextProperty, "YourAccountIsAboutToExpireMessage3");
                this.TxtMessage.Inlines.Add(run3);
                this.TxtMessage.Inlines.Add(" ");

                var textBlock1 = new TextBlock();
                textBlock1.SetResourceReference(TextBlock.TextProperty, "YourAccountIsAboutToExpireMessage4");
                textBlock1.Style = (Style)FindResource("TextStyle14_Semibold");
                textBlock1.Margin = new Thickness(0, -2, 0, 0);
                this.TxtMessage.Inlines.Add(textBlock1);
                this.TxtMessage.Inlines.Add(" ");

                var run4 = new Run();
                run4.SetResourceReference(Run.TextProperty, "YourAccountIsAboutToExpireMessage5");
                this.TxtMessage.Inlines.Add(run4);
            }
        }

        private void BtnRenewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Recharge and purchase differ only in the state passed to PlansPage; the new page is
            // faded in before this dialog closes.
            var plansPage = new Pages.PlansPage(this._refererPage, PlansPageState.Recharge);
            MainWindow.FadeView(plansPage);

            Close();
        }

        private void BtnLater_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnPurchaseAccount_Click(object sender, RoutedEventArgs e)
        {
            var plansPage = new Pages.PlansPage(this._refererPage, PlansPageState.Purchase);

            MainWindow.FadeView(plansPage);

            Close();
        }
    }
}
