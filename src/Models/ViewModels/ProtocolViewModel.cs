/*
 * Wraps an API service entry as a selectable protocol. Setting IsSelected notifies bindings and,
 * only when it is set true, raises SelectionChanged so a parent can react to the newly chosen
 * protocol.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using API = CalmeRel.Models.API;

namespace CalmeRel.Models.ViewModels
{
    public class ProtocolViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event System.Action<ProtocolViewModel> SelectionChanged;


        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged();

                if (value)
                    SelectionChanged?.Invoke(this);
            }
        }


        public bool HasStatus
        {
            get
            {
                // True when the service has a non-empty description; it is computed on each read
                // and never announced, so it reflects ServiceInfo as it is when the binding reads
                // it.
                return !string.IsNullOrEmpty(ServiceInfo.Description);
            }
        }


        public API.ServiceInfo ServiceInfo { get; set; }

        public ProtocolViewModel(API.ServiceInfo serviceInfo)
        {
            ServiceInfo = serviceInfo;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
