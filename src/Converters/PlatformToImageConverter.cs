/*
 * A one-way WPF binding converter that returns the icon brush resource "Icon_Platform_" plus the
 * platform's name. It falls back to "Icon_Question" for null, non-platform or unmatched values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CalmeRel.Converters
{
    public class PlatformToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is Models.API.Platform))
                return (DrawingBrush)Application.Current.TryFindResource("Icon_Question");

            Models.API.Platform platform = (Models.API.Platform)value;

            // A platform named X looks up "Icon_Platform_X".
            object icon = Application.Current.TryFindResource("Icon_Platform_" + platform.Name);
            if (icon == null)
                icon = Application.Current.TryFindResource("Icon_Question");
            return (DrawingBrush)icon;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding there is nothing to write back.
            return DependencyProperty.UnsetValue;
        }
    }

}
