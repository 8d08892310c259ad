/*
 * A modal dialog that collects a four-digit captcha in four one-character text boxes and sends it,
 * with the current captcha session id, to request a test account. The dialog is its own
 * DataContext, and its properties raise PropertyChanged so the XAML bindings follow them. The key
 * and text handlers move focus between the boxes by their numeric Tag. An OK result raises
 * OnSuccess with the account and closes the dialog. Other results either set ErrorMessage and
 * HasError, or shake the boxes and fetch a new captcha session, which uses the shared cancellation
 * token that Cancel trips.
 */
using CalmeRel.Commands.LoginPageCommands;
using CalmeRel.Controllers;
using CalmeRel.Controls;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models.API;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace CalmeRel.Views;

public partial class CaptchaModalDialog : ModalDialog, INotifyPropertyChanged
{
    /// <summary>
    /// Resolved from App.ServiceProvider in the constructor and used for both the captcha request
    /// and the test-account request.
    /// </summary>
    private readonly IApiController _apiController;
    public event PropertyChangedEventHandler? PropertyChanged;
    public RefreshCaptchaCommand RefreshCaptchaCommand { get; set; }

    /// <summary>
    /// Taken from the dialog's XAML resources after InitializeComponent. It is started once and
    /// afterwards only paused and resumed.
    /// </summary>
    private Storyboard _refreshSpinAnimation;
    /// <summary>
    /// Only RequestCaptchaAsync receives this token. The submit request does not, so Cancel can
    /// only interrupt a captcha refresh.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Records that Begin has already run, so later refreshes call Resume and continue the spin
    /// from where Pause left it.
    /// </summary>
    bool _refreshSpinAnimationAlreadyBegun = false;

    private bool _hasError;
    public bool HasError
    {
        get => _hasError;
        set
        {
            _hasError = value;
            RaisePropertyChanged();
        }
    }

    private CaptchaSession _captchaSession;
    public CaptchaSession CaptchaSession
    {
        get => _captchaSession;
        set
        {
            _captchaSession = value;
            RaisePropertyChanged();
        }
    }

    private string _errorMessage;
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Each field holds the text of one box. Setting the matching Captcha property instead of the
    /// field is what notifies the bindings.
    /// </summary>
    public string _captcha1;
    public string _captcha2;
    public string _captcha3;
    public string _captcha4;

    public string Captcha1
    {
        get => _captcha1;
        set
        {
            _captcha1 = value;
            RaisePropertyChanged();
        }
    }

    public string Captcha2
    {
        get => _captcha2;
        set
        {
            _captcha2 = value;
            RaisePropertyChanged();
        }
    }

    public string Captcha3
    {
        get => _captcha3;
        set
        {
            _captcha3 = value;
            RaisePropertyChanged();
        }
    }

    public string Captcha4
    {
        get => _captcha4;
        set
        {
            _captcha4 = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Null fields concatenate as empty strings. Before any input the code is "", and the boxes
    /// "3", "", "7", "1" give "371".
    /// </summary>
    string CaptchaCode => Captcha1 + Captcha2 + Captcha3 + Captcha4;
    /// <summary>
    /// Only the length is checked here; the text input handler is what limits the boxes to digits.
    /// For example, "371" has length 3, so BtnContinue_Click shows the validation shake and sends
    /// nothing.
    /// </summary>
    bool IsCaptchaCodeValid => CaptchaCode.Length == 4;

    /// <summary>
    /// Raised only for TestAccountStatus.OK, just before the dialog closes.
    /// </summary>
    public event Action<TestAccountCredentials> OnSuccess;

    /// <summary>
    /// The initial session is written to the field without notification, because bindings read it
    /// when DataContext is assigned at the end.
    /// </summary>
    public CaptchaModalDialog(CaptchaSession captchaSession)
    {
        _captchaSession = captchaSession;
        _apiController = App.ServiceProvider.GetService<IApiController>();
        _cancellationTokenSource = new();

        InitializeComponent();
        _refreshSpinAnimation = (Resources["RefreshSpinAnimation"] as Storyboard)!;
        DataContext = this;
    }

    private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
    {
        TxtCaptcha1.Focus();
        // Fixes the container width at 40 less than its measured width at load, so later layout
        // passes no longer size it.
        GridCaptchaTextContainer.Width = GridCaptchaTextContainer.ActualWidth - 40;
    }

    /// <summary>
    /// On Backspace the current box is cleared and focus moves to the box whose Tag is one lower.
    /// The first box finds no match, so focus stays where it is.
    /// </summary>
    private void TxtCaptcha_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var TxtBox = sender as TextBox;
        // A null Tag converts to 0. A non-numeric Tag throws, so every captcha box needs a numeric
        // Tag.
        var Tag = Convert.ToInt32(TxtBox!.Tag);
        var PreviousIndex = Tag - 1;
        if (e.Key == Key.Back)
        {
            TxtBox.Clear();
            var PreviousTextBox = GridCaptchaTextContainer.Children
                    .OfType<TextBox>()
                    .FirstOrDefault(TxtBox => Convert.ToInt32(TxtBox.Tag) == PreviousIndex);
            PreviousTextBox?.Focus();
        }
    }

    /// <summary>
    /// Any typed text first removes the invalid marks that ShowCaptchaValidationError put on the
    /// boxes.
    /// </summary>
    private void TxtCaptcha_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var TextInput = e.Text;

        foreach (var childBox in GridCaptchaTextContainer.Children.OfType<TextBox>())
        {
            var bindingExpression = BindingOperations.GetBindingExpressionBase(childBox, TextBox.TextProperty);
            Validation.ClearInvalid(bindingExpression);
        }

        var TxtBox = sender as TextBox;
        var Tag = Convert.ToInt32(TxtBox!.Tag);
        var NextIndex = Tag + 1;

        // Convert Inputed Value to English
        var PersianInputedNumber = new Regex("^[۰۱۲۳۴۵۶۷۸۹]+"); // regex that matches persian digits
        // The pattern is anchored only at the start, so input that begins with a Persian digit has
        // the whole string converted. Anything left that is not an ASCII digit is rejected by the
        // next check.
        if (PersianInputedNumber.IsMatch(TextInput))
        {
            var CultureFrom = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("fa-IR");
            var CultureTo = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("en-US");
            TextInput = Extensions.Extensions.ConvertDigitChar(TextInput, CultureFrom, CultureTo);
        }

        // Only Numbers Allowed
        var OnlyNumbersAllowed = new Regex("[^0-9]+");
        // A single character outside 0-9 anywhere in the input rejects all of it; marking the
        // event handled keeps it out of the box.
        if (OnlyNumbersAllowed.IsMatch(TextInput))
        {
            e.Handled = true;
            return;
        }


        // The box text is replaced rather than appended to, so typing "5" into a box holding "2"
        // leaves "5". Handling the event stops WPF from also inserting the character.
        TxtBox.Text = TextInput.ToString();
        e.Handled = true;
        var NextTextBox = GridCaptchaTextContainer.Children
                    .OfType<TextBox>()
                    .FirstOrDefault(TxtBox => Convert.ToInt32(TxtBox.Tag) == NextIndex);
        // The next box is cleared before it gets focus, so the next digit overwrites it. After the
        // last box there is no match and focus stays put.
        if (NextTextBox is not null)
        {
            NextTextBox.Clear();
            NextTextBox?.Focus();
        }
    }

    /// <summary>
    /// CallerMemberName fills in the name of the calling property setter, so each setter notifies
    /// its own property.
    /// </summary>
    public void RaisePropertyChanged([CallerMemberName] string callerName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
    }

    /// <summary>
    /// Only this path resets ErrorMessage. RefreshCaptchaAsync resets HasError alone, so an old
    /// message text would otherwise remain.
    /// </summary>
    private async void BtnRefreshCaptcha_Click(object sender, RoutedEventArgs e)
    {
        if (ErrorMessage != null)
        {
            HasError = false;
            ErrorMessage = null;
        }
        await RefreshCaptchaAsync();
    }

    private async void BtnContinue_Click(object sender, RoutedEventArgs e)
    {
        if (!IsCaptchaCodeValid)
        {
            ShowCaptchaValidationError();
            return;
        }

        await SubmitCaptchaAsync();
    }

    /// <summary>
    /// Locks the panel and swaps the button label for the loading indicator, waits for the response
    /// and then a further 1000 ms, and only then restores the UI and acts on the result.
    /// </summary>
    private async Task SubmitCaptchaAsync()
    {
        HasError = false;

        this.Cursor = Cursors.AppStarting;
        PanelCaptchaContainer.Disable();

        OpacityAnimation.AnimateOpacity(BtnContinueText, 1, 0);
        OpacityAnimation.AnimateOpacity(BtnContinueLoading, 0, 1);
        BtnContinueLoading.IsLoading = true;
        var response = await _apiController.RequestTestAccountAsync(CaptchaSession.Id, CaptchaCode);
        await Task.Delay(1000);

        this.Cursor = Cursors.Arrow;
        OpacityAnimation.AnimateOpacity(BtnContinueText, 0, 1);
        OpacityAnimation.AnimateOpacity(BtnContinueLoading, 1, 0);
        BtnContinueLoading.IsLoading = false;
        PanelCaptchaContainer.Enable();

        // The text comes from FromDictionary with {STATUS_CODE} replaced. A status of 403, for
        // example, puts "403" into the message. Without a status code the "ServerError" key is
        // used.
        if (response.Error != null)
        {
            if (response.StatusCode.HasValue)
                ErrorMessage = "ServerErrorWithStatusCode".FromDictionary().Replace("{STATUS_CODE}", response.StatusCode.ToString());
            else
                ErrorMessage = "ServerError".FromDictionary();
            HasError = true;
            return;
        }

        var testAccount = response.Result;
        // A status that is not listed below leaves the UI unchanged, and the dialog stays open.
        switch (testAccount.Status)
        {
            case TestAccountStatus.OK:
                OnSuccess?.Invoke(testAccount.Account);
                Close();
                break;
            // The shake runs three 200 ms cycles, 600 ms in all, so it ends within the one-second
            // wait before the refresh clears the boxes and fetches a new session.
            case TestAccountStatus.InvalidCode:
            case TestAccountStatus.IpConflict:
            case TestAccountStatus.NotFoundOrExpired:
                ShowCaptchaValidationError();
                await Task.Delay(1000);
                await RefreshCaptchaAsync();
                break;
            case TestAccountStatus.AlreadyTaken:
            case TestAccountStatus.Exceeded:
            case TestAccountStatus.AccountNotSetOnAuthServer:
            case TestAccountStatus.AuthServerError:
                // The key is built from the enum name, for example Exceeded gives
                // "TestAccountStatusExceededError".
                ErrorMessage = $"TestAccountStatus{testAccount.Status}Error".FromDictionary();
                HasError = true;
                break;
        }
    }

    /// <summary>
    /// Clears the boxes, locks the input and spins the refresh icon while a new captcha is
    /// requested, then unlocks the input and focuses the first box. After an error the old
    /// CaptchaSession is kept, and the fallback key without a status code is "InternetError" rather
    /// than "ServerError".
    /// </summary>
    private async Task RefreshCaptchaAsync()
    {
        HasError = false;

        ClearCaptcha();

        PanelCaptchaContainer.Disable();
        BtnContinue.Disable();

        if (_refreshSpinAnimationAlreadyBegun == false)
        {
            _refreshSpinAnimation.Begin();
            _refreshSpinAnimationAlreadyBegun = true;
        }
        else
            _refreshSpinAnimation.Resume();

        var response = await _apiController.RequestCaptchaAsync(_cancellationTokenSource.Token);

        _refreshSpinAnimation.Pause();

        PanelCaptchaContainer.Enable();
        BtnContinue.Enable();

        TxtCaptcha1.Focus();

        if (response.Error != null)
        {
            if (response.StatusCode.HasValue)
                ErrorMessage = "ServerErrorWithStatusCode".FromDictionary().Replace("{STATUS_CODE}", response.StatusCode.ToString());
            else
                ErrorMessage = "InternetError".FromDictionary();
            HasError = true;
            return;
        }

        // Goes through the property, so bindings pick up the new session.
        CaptchaSession = response.Result;
    }

    /// <summary>
    /// Uses the properties rather than the fields so the bound boxes empty on screen.
    /// </summary>
    private void ClearCaptcha()
    {
        Captcha1 = string.Empty;
        Captcha2 = string.Empty;
        Captcha3 = string.Empty;
        Captcha4 = string.Empty;
    }

    /// <summary>
    /// Each box's Text binding is marked invalid with a generic ExceptionValidationRule error, and
    /// that mark stays until the next text input clears it.
    /// </summary>
    private void ShowCaptchaValidationError()
    {
        
        foreach (var childBox in GridCaptchaTextContainer.Children.OfType<TextBox>())
        {
            var bindingExpression = BindingOperations.GetBindingExpression(childBox, TextBox.TextProperty);
            var validationError = new ValidationError(new ExceptionValidationRule(), bindingExpression);
            Validation.MarkInvalid(bindingExpression, validationError);
        }

        // Create animation to show the user textboxes are not valid
        ThicknessAnimationUsingKeyFrames marginAnimation = new()
        {
            RepeatBehavior = new RepeatBehavior(3),
            FillBehavior = FillBehavior.Stop
        };
        // The keyframes move the left margin 0, 20, 0, -20, 0 over 200 ms. Because the other sides
        // are 0 in each Thickness, the top, right and bottom margins are also 0 while the
        // animation runs.
        marginAnimation.KeyFrames.Add(
            new LinearThicknessKeyFrame(
                new Thickness() { Left = 0 },
                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
        marginAnimation.KeyFrames.Add(
            new LinearThicknessKeyFrame(
                new Thickness() { Left = 20 },
                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(50))));
        marginAnimation.KeyFrames.Add(
            new LinearThicknessKeyFrame(
                new Thickness() { Left = 0 },
                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100))));
        marginAnimation.KeyFrames.Add(
            new LinearThicknessKeyFrame(
                new Thickness() { Left = -20 },
                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150))));
        marginAnimation.KeyFrames.Add(
            new LinearThicknessKeyFrame(
                new Thickness() { Left = 0 },
                KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));

        // FillBehavior.Stop returns the margin to its base value once the three repeats finish.
        GridCaptchaTextContainer.BeginAnimation(MarginProperty, marginAnimation);
    }

    /// <summary>
    /// The cancel trips a captcha request that is still in flight, and the dialog then closes.
    /// </summary>
    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        _cancellationTokenSource.Cancel();
        Close();
    }
}
