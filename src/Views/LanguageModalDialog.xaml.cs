/*
 * A language picker dialog. On load, it lists the available languages sorted by the English name
 * of each culture's parent and marks the current language as selected. Clicking a language applies
 * it through the language manager service, but only when IsFirstLoad is true. It then closes the
 * dialog and passes the chosen dictionary to OnLanguageChanged subscribers.
 */
using Markdig;
using CalmeRel.Models;
using CalmeRel.Models.ViewModels;
using CalmeRel.Services;
using CalmeRel.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for LanguageModalDialog.xaml
    /// </summary>
    public partial class LanguageModalDialog : Controls.ModalDialog
    {
        /// <summary>
        /// When false, picking a language does not apply it here, and the OnLanguageChanged event
        /// is the only effect of the choice.
        /// </summary>
        public bool IsFirstLoad { get; set; }
        private readonly ILanguageManagerService _languageManagerService;

        public event System.Action<LanguageDictionary> OnLanguageChanged;

        private ObservableCollection<LanguageViewModel> _languageItems = new ObservableCollection<LanguageViewModel>();

        public LanguageModalDialog(bool isFirstLoad = true)
        {
            IsFirstLoad = isFirstLoad;
            // The service is resolved from the app-wide provider rather than injected, because the
            // dialog is created with new.
            _languageManagerService = App.ServiceProvider.GetService<ILanguageManagerService>();
            InitializeComponent();
            DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Sorting by the parent culture groups regional variants under their neutral language,
            // so en-US and en-GB both sort under "English".
            var availableLanguages = LanguageManager.AvailableLanguages.OrderBy(x=>x.Culture.Parent.EnglishName);
            // current is null when no language is active yet, and then no item starts selected.
            var current = LanguageManager.CurrentLanguage?.LanguageName;
            foreach (var item in availableLanguages)
            {
                var langVM = new LanguageViewModel(item);

                if(current != null)
                if (item.LanguageName == current.Value)
                    langVM.IsSelected = true;

                _languageItems.Add(langVM);
            }
            LanguagePanel.ItemsSource = _languageItems;
        }

        private void RadioLanguage_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            LanguageViewModel item = radioButton.DataContext as LanguageViewModel;
            Languages selectedLanguage = item.LanguageDictionary.LanguageName;
            if (IsFirstLoad)
            {
                _languageManagerService.ChangeLanguage(selectedLanguage);
            }
            // The dialog closes before the event fires, so subscribers run after it is already
            // closed.
            Close();
            OnLanguageChanged?.Invoke(item.LanguageDictionary);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
