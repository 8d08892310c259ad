/*
 * Shows every tag from the tag repository, sorted by KeyName and wrapped in TagViewModel, as the
 * bindable TagItems collection. The back button asks the owning ServerModalDialog to slide back to
 * its server list view.
 */
using CalmeRel.Models.API;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using CalmeRel.Services;
using CalmeRel.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.UserControls
{
    public partial class TagDescriptionsUserControl : UserControl
    {
        private readonly ITagRepository _tagRepository;
        private ServerModalDialog _serverModalDialog;
        public ObservableCollection<TagViewModel> TagItems { get; set; }

        public TagDescriptionsUserControl(ServerModalDialog serverModalDialog)
        {
            _serverModalDialog = serverModalDialog;
            _tagRepository = App.ServiceProvider.GetService<ITagRepository>();
            TagItems = new ObservableCollection<TagViewModel>();
            // The collection is filled before InitializeComponent and the DataContext assignment,
            // so the first binding pass already sees the full sorted list.
            var tags = _tagRepository.All().OrderBy(t => t.KeyName).ToList();

            foreach (var item in tags)
            {
                var tagItem = new TagViewModel(item);
                TagItems.Add(tagItem);
            }
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// The handler is async void because it is an event handler, so it awaits the slide without
        /// blocking the UI thread.
        /// </summary>
        private async void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            await this._serverModalDialog.SlideViewAsync(this._serverModalDialog.ServerListUserControlInstance, true);
        }
    }
}
