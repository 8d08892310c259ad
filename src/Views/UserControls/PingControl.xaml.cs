/*
 * Bindable state for a ping indicator. Address is a dependency property so XAML can set or bind
 * it. IsPinging and three candle flags are plain properties that raise PropertyChanged whenever
 * they are set. The control holds no behaviour beyond these notifications.
 */
using CalmeRel.Services;
using CalmeRel.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.UserControls
{
    /// <summary>
    /// Interaction logic for PingControl.xaml
    /// </summary>
    public partial class PingControl : UserControl, INotifyPropertyChanged
    {
        private bool _isPinging = false;
        private bool _candle1On = false;
        private bool _candle2On = false;
        private bool _candle3On = false;
        /// <summary>
        /// Registered with a default of null, so Address reads null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty AddressProperty
           = DependencyProperty.Register("Address", typeof(string), typeof(PingControl), new PropertyMetadata(default(string)));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because WPF bindings set the
        /// dependency property directly and would skip any extra logic put here.
        /// </summary>
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public bool IsPinging
        {
            get => _isPinging; set
            {
                // The notification fires on every assignment, even when the new value equals the
                // old one.
                _isPinging = value;
                RaisePropertyChanged();
            }
        }

        public bool Candle1On
        {
            get => _candle1On; set
            {
                _candle1On = value;
                RaisePropertyChanged();
            }
        }

        public bool Candle2On
        {
            get => _candle2On; set
            {
                _candle2On = value;
                RaisePropertyChanged();
            }
        }

        public bool Candle3On
        {
            get => _candle3On; set
            {
                _candle3On = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the Candle2On setter raises
        /// "Candle2On" without passing a string.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
