/*
 * Lets the user pick how a protocol is chosen from a fixed list of two options, and saves the
 * choice as an integer local setting. The constructor reads the stored setting, builds one view
 * model per option and marks the one whose enum value equals the stored integer, then binds the
 * dialog to itself. Clicking an option writes its enum value back through the repository and
 * closes the dialog.
 */
using CalmeRel.Controls;
using CalmeRel.Models;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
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
    /// Interaction logic for ProtocolTypeModalDialog.xaml
    /// </summary>
    public partial class ProtocolTypeModalDialog : ModalDialog, INotifyPropertyChanged
    {
        private readonly ILocalSettingRepository _localSettingRepository;

        /// <summary>
        /// Loaded once in the constructor; the click handler changes its Value and passes this same
        /// object back to the repository to persist it.
        /// </summary>
        private Setting<int> _protocolTypeSetting;
        public ObservableCollection<ProtocolTypeViewModel> ProtocolTypeItems { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ProtocolTypeModalDialog()
        {
            this._localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();

            this._protocolTypeSetting = this._localSettingRepository.FindByName<int>("ProtocolSelectionType");

            this.ProtocolTypeItems = new ObservableCollection<ProtocolTypeViewModel>();

            var protocolTypes = new List<ProtocolSelectionTypes>()
            {
                ProtocolSelectionTypes.Recommended,
                ProtocolSelectionTypes.LastConnected
            };

            foreach (var protocolType in protocolTypes)
            {
                var item = new ProtocolTypeViewModel(protocolType);
                // The stored integer is compared with each enum's numeric value; if it equals
                // neither option, no item starts selected.
                if ((int)protocolType == this._protocolTypeSetting.Value)
                    item.IsSelected = true;

                this.ProtocolTypeItems.Add(item);
            }

            // The collection is filled before the XAML loads, so its bindings find every item once
            // DataContext is set below.
            InitializeComponent();

            this.DataContext = this;
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void RadioLanguage_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void RadioLastConnectedProtocol_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void RadioRecommendedProtocol_Checked(object sender, RoutedEventArgs e)
        {

        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        private void RadioProtocol_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            // Each radio button sits in an item template, so its DataContext is the view model of
            // the option that was clicked.
            var protocolType = (ProtocolTypeViewModel)button.DataContext;

            this._protocolTypeSetting.Value = (int)protocolType.ProtocolType;
            this._localSettingRepository.Update<int>(this._protocolTypeSetting);

            this.Close();
        }

        public ProtocolSelectionTypes GetSelectedProtocolType()
        {
            // Throws InvalidOperationException when no item is selected, for example when the
            // stored setting matched no option.
            return this.ProtocolTypeItems.First(p => p.IsSelected).ProtocolType;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
