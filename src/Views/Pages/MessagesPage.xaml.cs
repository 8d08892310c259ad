/*
 * Shows the user's messages as a list of view models built from the message service, with one edit
 * mode for the whole list and counts of total and unread messages. ReInitialize rebuilds the list
 * from the service when the service reports a change and when the page loads. Each item's view,
 * read and delete events come back to handlers here, which call the service and refresh the
 * counts. Deleting removes the single row in place instead of rebuilding the list. The edit flag
 * lives on the page and is copied onto every item, and it is switched off when the list empties or
 * the service's collection changes.
 */
using CalmeRel.Commands;
using CalmeRel.Models.API;
using CalmeRel.Models.ViewModels;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Interaction logic for MessagesPage.xaml
    /// </summary>
    public partial class MessagesPage : UserControl, INotifyPropertyChanged
    {
        private readonly IMessageService _messageService;
        /// <summary>
        /// Rebuilt in full by ReInitialize and trimmed one item at a time on delete; its
        /// CollectionChanged handler watches for the list becoming empty.
        /// </summary>
        public ObservableCollection<MessageViewModel> MessageItems { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand ToggleEditStateCommand { get; set; }
        private bool _isEditState;
        public bool IsEditState
        {
            get => _isEditState;
            set
            {
                _isEditState = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The three count properties are computed on read and raise no change notification of
        /// their own, so every path that changes MessageItems or a read flag raises them by name.
        /// </summary>
        public int MessagesCount => MessageItems.Count;
        public int UnreadMessagesCount => MessageItems.Count(m => !m.IsRead);

        /// <summary>
        /// True for one or more messages: a count of 0 gives false and a count of 1 gives true.
        /// </summary>
        public bool HasAnyMessages => MessagesCount >= 1;

        private bool _isFirstLoad = true;

        /// <summary>
        /// ReInitialize fills the list before InitializeComponent, so the bindings created there
        /// find it already populated; DataContext is set last.
        /// </summary>
        public MessagesPage()
        {
            _messageService = App.ServiceProvider.GetService<IMessageService>();
            _messageService.OnCollectionUpdated += MessageService_OnCollectionUpdated;
            MessageItems = new ObservableCollection<MessageViewModel>();
            MessageItems.CollectionChanged += MessageItems_CollectionChanged;
            ToggleEditStateCommand = new RelayCommand(ToggleEditStateCommandExecuted);
            ReInitialize();
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// The edit-mode reset runs on the thread that raised the event. The rebuild is queued to
        /// the UI dispatcher at DataBind priority and runs after this handler returns.
        /// </summary>
        private void MessageService_OnCollectionUpdated()
        {
            if (IsEditState)
            {
                IsEditState = false;
                foreach (var item in MessageItems)
                    item.IsEditState = IsEditState;
            }
            
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ReInitialize();
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Leaves edit mode once the list empties, for example after the last message is deleted,
        /// so the page does not stay in a mode with nothing to edit.
        /// </summary>
        private void MessageItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MessageItems.Count == 0 && IsEditState)
                IsEditState = false;
        }

        /// <summary>
        /// Flips the page's mode and pushes the new value to every item, so all rows switch
        /// together.
        /// </summary>
        private void ToggleEditStateCommandExecuted(object param)
        {
            IsEditState = !IsEditState;
            foreach (var item in MessageItems)
            {
                item.IsEditState = IsEditState;
            }
        }

        /// <summary>
        /// Messages are listed newest first by CreatedAt. Each new view model gets the page's three
        /// handlers and the current edit state before it is added.
        /// </summary>
        private void ReInitialize()
        {
            MessageItems.Clear();
            var messages = _messageService.Messages.OrderByDescending(m => m.CreatedAt);
            foreach (var message in messages)
            {
                var messageViewModel = new MessageViewModel(message);
                messageViewModel.OnViewCommandExecuted += MessageViewModel_OnViewCommandExecuted;
                messageViewModel.MessageHasRead += MessageViewModel_MessageHasRead;
                messageViewModel.OnDeleteCommandExecuted += MessageViewModel_OnDeleteCommandExecuted;
                messageViewModel.IsEditState = IsEditState;
                MessageItems.Add(messageViewModel);
            }

            // These are raised once after the loop rather than per item, because their values are
            // computed from the finished list.
            RaisePropertyChanged(nameof(MessagesCount));
            RaisePropertyChanged(nameof(HasAnyMessages));
            RaisePropertyChanged(nameof(UnreadMessagesCount));
        }

        /// <summary>
        /// The handler is detached around DeleteMessage so that a collection change reported by the
        /// service during the delete does not trigger a full rebuild. The single row is removed
        /// locally instead, and the handler is re-attached afterwards.
        /// </summary>
        private void MessageViewModel_OnDeleteCommandExecuted(MessageViewModel messageViewModel)
        {
            _messageService.OnCollectionUpdated -= MessageService_OnCollectionUpdated;
            _messageService.DeleteMessage(messageViewModel.Id);
            MessageItems.Remove(messageViewModel);
            _messageService.OnCollectionUpdated += MessageService_OnCollectionUpdated;

            RaisePropertyChanged(nameof(MessagesCount));
            RaisePropertyChanged(nameof(HasAnyMessages));
            RaisePropertyChanged(nameof(UnreadMessagesCount));
        }

        /// <summary>
        /// Persists the read flag through the service and refreshes only the unread count, the one
        /// value that depends on it.
        /// </summary>
        private void MessageViewModel_MessageHasRead(MessageViewModel messageViewModel)
        {
            _messageService.SetRead(messageViewModel.Id);
            RaisePropertyChanged(nameof(UnreadMessagesCount));
        }

        /// <summary>
        /// Passes this page to the detail page along with the selected message.
        /// </summary>
        private async void MessageViewModel_OnViewCommandExecuted(MessageViewModel messageViewModel)
        {
            await MainWindow.SlideViewAsync(new MessagePage(messageViewModel, this));
        }

        private async void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.SlideViewAsync(HomePage.Instance, true);
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isFirstLoad = false;
            if (!_isFirstLoad)
                ReInitialize();
        }
    }
}
