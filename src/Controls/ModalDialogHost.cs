/*
 * Keeps modal dialogs in an observable queue and shows one of them at a time as ActiveDialog.
 * Adding to the queue drives the switching: a forced dialog (IsForce) replaces whatever is on
 * screen at once, while an unforced one is shown only if it is the sole entry. A closing dialog
 * removes itself through OnClosed, and the queue's head becomes active. Once the queue stays
 * empty, the host plays its closing storyboard. The template's close button closes the active
 * dialog if that dialog allows it.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Linq;
using System;

namespace CalmeRel.Controls
{
    public class ModalDialogHost : ContentControl, INotifyPropertyChanged
    {
        #region Members
        private Storyboard _onOpenedAnimation;
        private Storyboard _onClosedAnimation;
        private ModalDialog _activeDialog;
        #endregion

        #region Events

        public event Action OnAllDialogsClosed;
        public event Action OnDialog;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        public ObservableCollection<ModalDialog> Queue { get; private set; }
        private Button CloseButton { get; set; }
        #endregion

        static ModalDialogHost()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalDialogHost), new FrameworkPropertyMetadata(typeof(ModalDialogHost)));
        }

        bool _isDisplaying = false;

        /// <summary>
        /// Acts only on a real change, so setting true again while open does not replay the opened
        /// storyboard. The storyboards come from OnApplyTemplate and must exist before this is
        /// first set.
        /// </summary>
        public bool IsDisplaying
        {
            get => _isDisplaying;
            set
            {
                if (_isDisplaying == value)
                    return;
                _isDisplaying = value;
                if (value)
                {
                    ShowDialogHost();
                }
                else
                {
                    HideDialogHost();
                }
            }
        }

        void ShowDialogHost()
        {
            _onOpenedAnimation.Begin(this); // This will play the opened animation.
            OnDialog?.Invoke();
        }

        void HideDialogHost()
        {
            _onClosedAnimation.Begin(this); // This will play the closed animation.
            OnAllDialogsClosed?.Invoke();
        }

        /// <summary>
        /// Raises PropertyChanged so bindings against the host, which is its own DataContext, see
        /// the new dialog.
        /// </summary>
        public ModalDialog ActiveDialog
        {
            get
            {
                return _activeDialog;
            }
            set
            {
                _activeDialog = value;
                RaisePropertyChanged("ActiveDialog");
            }
        }

        public ModalDialogHost()
        {
            Queue = new ObservableCollection<ModalDialog>();
            Queue.CollectionChanged += Queue_CollectionChanged;
            DataContext = this;
        }

        /// <summary>
        /// Hides the current dialog, swaps in the new one, and slides the new one up only if it was
        /// hidden earlier. A fresh dialog is not hidden and shows itself on Loaded. Callers do not
        /// await this.
        /// </summary>
        private async void ChangeDialog(ModalDialog newModalDialog)
        {      
            if (ActiveDialog == newModalDialog)
                return;

            if (ActiveDialog != null)
                await ActiveDialog.HideAsync();

            ActiveDialog = newModalDialog;

            if (newModalDialog.IsHidden)
                await newModalDialog.ShowAsync();
        }

        private void Queue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Insert and Add put in one item at a time, so the first new item is the one that
                // was added.
                ModalDialog newDialog = e.NewItems.Cast<ModalDialog>().FirstOrDefault();
                if (newDialog.IsForce)
                {
                    ChangeDialog(newDialog);
                }
                else
                {
                    // The new dialog is already in the queue and is unforced, so a true result
                    // here means another, forced dialog holds the screen and this one waits.
                    bool containsForcedDialog = Queue.Any(itm => itm.IsForce);
                    if (containsForcedDialog)
                        return;

                    // An unforced dialog is switched to only when it is the whole queue, such as
                    // the first dialog on an empty host.
                    if (Queue.Count == 1 && newDialog == Queue.First())
                        ChangeDialog(newDialog);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (Queue.Any()) 
                {
                    // The head is assigned directly, without ChangeDialog's hide-and-show steps.
                    ActiveDialog = Queue.First(); 
                }
                else
                {
                    CloseIfQueueIsEmpty();
                }
            }
        }

        private async void CloseIfQueueIsEmpty()
        {
            // Re-checks after 10 ms, so a dialog queued within that window keeps the host open
            // instead of closing it.
            await Task.Delay(10);
            if (!Queue.Any())
            {
                ActiveDialog = null;
                OnAllDialogsClosed?.Invoke();
                IsDisplaying = false;
            }
        }

        public Task ShowAsync(ModalDialog modalDialog)
        {
            if (!IsDisplaying)
                Task.Delay(300);
            IsDisplaying = true;

            var tcs = new TaskCompletionSource<bool>();
            
            // A forced dialog, or any dialog on an empty queue, goes to the head.
            if (modalDialog.IsForce || (Queue.Count == 0))
            {
                Queue.Insert(0, modalDialog);
            }
            else
            {
                // Queue chain right after the last forced dialog.
                var forcedDialog = Queue.LastOrDefault(dlg => dlg.IsForce);
                // With queue [F, A, B] where F is forced, an unforced C is placed at index 1,
                // giving [F, C, A, B]. This is ahead of dialogs queued without a forced one before
                // them.
                if (forcedDialog != null)
                {
                    var insertTo = Queue.IndexOf(forcedDialog);
                    Queue.Insert(insertTo + 1, modalDialog);
                }
                else
                {
                    Queue.Add(modalDialog);
                }
            }

            // CloseAsync raises OnClosing only once per dialog, so the task is completed exactly
            // once, as closing begins.
            modalDialog.OnClosing += (a) =>
            {
                tcs.SetResult(true);
            };

            modalDialog.OnClosed += ModalDialog_OnClosed;

            return tcs.Task;
        }

        /// <summary>
        /// Always appends at the end whatever IsForce says, and returns nothing to await. The
        /// host's opening waits 300 ms only when it was not already displaying.
        /// </summary>
        public async void AddToQueue(ModalDialog modalDialog)
        {
            if (!IsDisplaying)
                await Task.Delay(300);
            IsDisplaying = true;

            Queue.Add(modalDialog);

            modalDialog.OnClosed += ModalDialog_OnClosed;
        }

        private void ModalDialog_OnClosed(ModalDialog modalDialog)
        {
            // The removal raises a Remove change, which Queue_CollectionChanged handles by
            // promoting the new head or closing the host.
            Queue.Remove(modalDialog);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Clone the animations because animations cannot be changed once they are frozen. (Control style usually gets frozen.)
            _onOpenedAnimation = ((Storyboard)Style.Resources["OnOpenedAnimation"]).Clone();
            _onClosedAnimation = ((Storyboard)Style.Resources["OnClosedAnimation"]).Clone();

            // The template must provide a Button named PART_CloseButton, or the subscription below
            // fails.
            CloseButton = GetTemplateChild("PART_CloseButton") as Button;
            CloseButton.Click += CloseButton_Click;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDialog != null)
            {
                // Only dialogs that allow click-away and are not already closing are closed by the
                // host's button.
                if (ActiveDialog.CloseOnClickAway && !ActiveDialog.IsClosed)
                {
                    ActiveDialog.Close();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed; ActiveDialog
        /// passes its name explicitly.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string callerName = "") 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
