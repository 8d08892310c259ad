/*
 * Lets the user choose how the theme is selected, offering only the modes the theme manager
 * reports as enabled, plus a manual mode that is always present. The stored ThemeSelectionType
 * setting is read once to mark the current mode. Clicking an option hands the change to the theme
 * manager rather than writing the setting here, then closes the dialog.
 */
using CalmeRel.Controls;
using CalmeRel.Models;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for ThemeSelectionTypeModalDialog.xaml
    /// </summary>
    public partial class ThemeSelectionTypeModalDialog : ModalDialog, INotifyPropertyChanged
    {
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IThemeManagerService _themeManagerService;

        /// <summary>
        /// Read only in the constructor to mark the initially selected item; this dialog never
        /// writes it.
        /// </summary>
        private Setting<int> _themeSelectionTypeSetting;

        public ObservableCollection<ThemeSelectionTypeViewModel> ThemeSelectionTypeItems { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ThemeSelectionTypeModalDialog()
        {
            this._localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            this._themeManagerService = App.ServiceProvider.GetService<IThemeManagerService>();

            this._themeSelectionTypeSetting = this._localSettingRepository.FindByName<int>("ThemeSelectionType");

            this.ThemeSelectionTypeItems = new ObservableCollection<ThemeSelectionTypeViewModel>();

            // Items are added in the order dynamic, system, manual; with dynamic disabled and
            // system enabled, the list is SystemDefault then ManualSwitch.
            var themes = new List<ThemeSelectionType>();
            if (this._themeManagerService.IsDynamicThemeEnabled)
                themes.Add(ThemeSelectionType.DynamicSwitch);

            if (this._themeManagerService.IsSystemThemeEnabled)
                themes.Add(ThemeSelectionType.SystemDefault);

            themes.Add(ThemeSelectionType.ManualSwitch);

            foreach (var themeType in themes)
            {
                var item = new ThemeSelectionTypeViewModel(themeType);
                // If the stored value names a mode that is not offered now, no item is selected
                // and GetSelectedThemeSelectionType throws.
                if ((int)themeType == this._themeSelectionTypeSetting.Value)
                    item.IsSelected = true;

                this.ThemeSelectionTypeItems.Add(item);
            }

            // The collection is filled before the XAML loads, so its bindings find every item once
            // DataContext is set.
            InitializeComponent();

            this.DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        private void RadioProtocol_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void RadioThemeSelectionType_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            // The clicked radio button's DataContext is the view model supplied by the item
            // template.
            var themeSelectionType = (ThemeSelectionTypeViewModel)button.DataContext;

            this._themeManagerService.ChangeThemeSelectionType(themeSelectionType.ThemeSelectionType);
            this.Close();
        }

        public ThemeSelectionType GetSelectedThemeSelectionType()
        {
            return this.ThemeSelectionTypeItems.First(p => p.IsSelected).ThemeSelectionType;
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
