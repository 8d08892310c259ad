/*
 * A one-way WPF binding converter that returns the icon brush resource "Icon_Tag_" plus the tag's
 * KeyName. It falls back to "Icon_Question" for null, non-tag or unmatched values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CalmeRel.Converters
{
    public class TagToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is Models.API.Tag))
                return (DrawingBrush)Application.Current.TryFindResource("Icon_Question");

            Models.API.Tag tag = (Models.API.Tag)value;

            // Keyed by KeyName, so a tag with KeyName X looks up "Icon_Tag_X".
            object icon = Application.Current.TryFindResource("Icon_Tag_" + tag.KeyName);

            if (icon == null)
                return (DrawingBrush)Application.Current.TryFindResource("Icon_Question");
            return (DrawingBrush)icon;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding there is nothing to write back.
            return DependencyProperty.UnsetValue;
        }
    }
}
