/*
 * Pairs a theme selection type with a selection flag for a chooser list. IsSelected raises
 * PropertyChanged on every assignment, even with an unchanged value, and has no other effect,
 * while the theme type is set at construction and never announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalmeRel.Models.ViewModels
{
    public class ThemeSelectionTypeViewModel : INotifyPropertyChanged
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

        public ThemeSelectionType ThemeSelectionType { get; set; }

        public ThemeSelectionTypeViewModel(ThemeSelectionType themeSelectionType)
        {
            this.ThemeSelectionType = themeSelectionType;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
