/*
 * Wraps a LanguageDictionary with a selection flag for a language list. IsSelected raises
 * PropertyChanged on every assignment, even when the value is unchanged, and has no other side
 * effect; the dictionary property itself raises no notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalmeRel.Models.ViewModels
{
    public class LanguageViewModel : INotifyPropertyChanged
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

        public LanguageDictionary LanguageDictionary { get; set; }

        public LanguageViewModel(LanguageDictionary languageDictionary)
        {
            this.LanguageDictionary = languageDictionary;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
