/*
 * Mirrors an API link for display and resolves its icon from application resources. The
 * constructor copies the link through Update, then picks the icon, then subscribes to
 * ThemeManager.ThemeChanged so the icon is looked up again whenever the theme changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using API = CalmeRel.Models.API;

namespace CalmeRel.Models.ViewModels
{
    public class LinkViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public LinkViewModel(API.Link link)
        {
            Update(link);
            RefreshIcon();

            ThemeManager.ThemeChanged += ThemeManager_ThemeChanged;
        }

        private void ThemeManager_ThemeChanged()
        {
            RefreshIcon();
        }

        public void Update(API.Link link)
        {
            Id = link.Id;
            KeyName = link.KeyName;
            Url = link.Url;
            Name = link.Name;
            OrderIndex = link.OrderIndex;
            DisplayOnMenu = link.DisplayOnMenu;
            IsHidden = link.IsHidden;

            // Only these five names are announced; Id, KeyName and Icon change without
            // notification here.
            RaisePropertyChanged("Name");
            RaisePropertyChanged("Url");
            RaisePropertyChanged("OrderIndex");
            RaisePropertyChanged("DisplayOnMenu");
            RaisePropertyChanged("IsHidden");
        }

        private void RefreshIcon()
        {
            // TryFindResource returns null for a missing key; for example, KeyName "help" looks up
            // Icon_help. Without a match the generic Icon_Link brush is used, and FindResource
            // throws if that key is missing too.
            var icon = Application.Current.TryFindResource($"Icon_{KeyName}");

            if (icon == null)
                icon = Application.Current.FindResource("Icon_Link");

            // The cast throws if the resource found is not a DrawingBrush.
            Icon = (DrawingBrush)icon;
            RaisePropertyChanged(nameof(Icon));
        }


        public System.Nullable<System.Int64> Id { get; set; }
        public string KeyName { get; set; }
        public object Name { get; set; }
        public string Url { get; set; }
        public int OrderIndex { get; set; }
        public bool DisplayOnMenu { get; set; }
        public bool IsHidden { get; set; }
        public DrawingBrush Icon { get; set; }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
