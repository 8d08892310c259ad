/*
 * Wraps an API tag with a selection flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using API = CalmeRel.Models.API;

namespace CalmeRel.Models.ViewModels
{
    public class TagViewModel: INotifyPropertyChanged
    {
        public API.Tag Tag { get; set; }

        public event Action<TagViewModel> SelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set {
                _isSelected = value;

                // Unlike the other selectable view models, this raises SelectionChanged on every
                // assignment, true or false and even when unchanged, and before PropertyChanged,
                // so listeners see deselections too.
                SelectionChanged?.Invoke(this);

                RaisePropertyChanged();
            }
        }

        public TagViewModel(API.Tag tag)
        {
            Tag = tag;
        }


        public void RaisePropertyChanged([CallerMemberName]string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
