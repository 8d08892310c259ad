/*
 * Presents one message in a list with read, edit and deleted flags, a shortened rendered preview
 * and three commands. Each command only raises its matching event with this instance and leaves
 * the action to the subscriber. Marking the message read raises MessageHasRead as well as
 * PropertyChanged.
 */
using CalmeRel.Commands;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CalmeRel.Models.ViewModels
{
    public class MessageViewModel : INotifyPropertyChanged
    {

        public Nullable<System.Int64> Id { get; set; }
        public Nullable<System.DateTime> ExpiryDate { get; set; }
        public Nullable<System.DateTime> CreatedAt { get; set; }
        public string Text { get; set; }
        public string ShortText { get; private set; }
        public string Url { get; set; }

        public ICommand ViewCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand VisitLinkCommand { get; set; }

        public event Action<MessageViewModel> OnViewCommandExecuted;
        public event Action<MessageViewModel> OnDeleteCommandExecuted;
        public event Action<MessageViewModel> OnVisitLinkCommandExecuted;
        
        public event Action<MessageViewModel> MessageHasRead;
        public event PropertyChangedEventHandler PropertyChanged;



        private bool _isRead;
        public bool IsRead
        {
            get { return _isRead; }
            set { 
                _isRead = value;
                RaisePropertyChanged("IsRead");

                // Fires on every assignment of true, including repeats; during construction no
                // handler is attached yet, so a message loaded as read raises nothing.
                if (value)
                    MessageHasRead?.Invoke(this);

            }
        }


        private bool _isEditState;
        public bool IsEditState
        {
            get { return _isEditState; }
            set
            {
                _isEditState = value;
                RaisePropertyChanged("IsEditState");

            }
        }


        /// <summary>
        /// Starts true; the delete command turns it false.
        /// </summary>
        private bool _notDeleted = true;
        public bool NotDeleted
        {
            get { return _notDeleted; }
            set
            {
                _notDeleted = value;
                RaisePropertyChanged("NotDeleted");

            }
        }


        public MessageViewModel(Message message)
        {
            this.Id = message.Id;
            this.ExpiryDate = message.ExpiryDate;
            this.CreatedAt = message.CreatedAt;
            this.Text = message.Text;
            this.Url = message.Url;
            this.IsRead = message.IsRead;

            ViewCommand = new RelayCommand(ViewCommandExecuted);
            DeleteCommand = new RelayCommand(DeleteCommandExecuted);
            VisitLinkCommand = new RelayCommand(VisitLinkCommandExecuted);


            var markdown = new MarkdownDeep.Markdown() { SummaryLength = -1 };

            // ShortText is the Markdown output of Text, cut to its first 100 characters: a
            // 250-character result keeps characters 0 to 99, and a 60-character result is kept
            // whole.
            ShortText = markdown.Transform(Text);

            if(ShortText.Length > 100)
                ShortText = ShortText.Substring(0, Math.Min(ShortText.Length, 100));
        }

        private void ViewCommandExecuted(object param)
        {
            OnViewCommandExecuted?.Invoke(this);
        }
        
        private async void DeleteCommandExecuted(object param)
        {
            // NotDeleted turns false at once so bindings can react, and OnDeleteCommandExecuted
            // runs only after a 300 ms pause.
            NotDeleted = false;
            await Task.Delay(300);
            OnDeleteCommandExecuted?.Invoke(this);
        }
        
        private void VisitLinkCommandExecuted(object param)
        {
            OnVisitLinkCommandExecuted?.Invoke(this);
        }

        
        public void RaisePropertyChanged([CallerMemberName]string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
