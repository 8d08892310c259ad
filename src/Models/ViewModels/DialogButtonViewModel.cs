/*
 * Backs a dialog button. Text notifies bindings when it is set, and ClickCommand raises OnClicked
 * with this instance so the dialog can tell which button was pressed.
 */
using CalmeRel.Commands;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalmeRel.Models.ViewModels
{
    public class DialogButtonViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<DialogButtonViewModel> OnClicked;


        public ICommand ClickCommand { get; set; }


        private string _text;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged();
            }
        }

        public DialogButtonViewModel()
        {
            // The command parameter is ignored; handlers decide by the button instance they
            // receive.
            ClickCommand = new RelayCommand((a) => {
                OnClicked?.Invoke(this);
            });
        }


        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName]string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
