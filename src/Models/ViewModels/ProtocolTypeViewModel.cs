/*
 * Pairs a protocol selection type with a selection flag for a chooser list. IsSelected raises
 * PropertyChanged on every assignment and nothing else, and the protocol type is set at
 * construction and never announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalmeRel.Models.ViewModels
{
    public class ProtocolTypeViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        public ProtocolSelectionTypes ProtocolType { get; set; }

        public ProtocolTypeViewModel(ProtocolSelectionTypes protocolType)
        {
            ProtocolType = protocolType;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
