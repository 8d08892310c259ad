/*
 * Turns a DateTime into a localized relative label for WPF bindings. Under an hour it shows
 * seconds or minutes ago, then "Today" or "Yesterday" at a time, then a weekday name within seven
 * days, and otherwise a short date that adds the year only when it differs from the current one.
 * The current time is ServerTime read as UTC and converted to local time. Every word comes from
 * the current language's resource entries through Translate.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalmeRel.Converters;

[ValueConversion(typeof(DateTime), typeof(string))]
public class TimeAgoConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a DateTime, including null, yields null.
        if (value is not DateTime)
            return null;

        CultureInfo cu = LanguageManager.CurrentLanguage.Culture;

        DateTime now = DateTime.SpecifyKind(ServerTime.DateTime, DateTimeKind.Utc).ToLocalTime();
        DateTime date = (DateTime)value;
        // Local values are kept as they are, while Utc and Unspecified values are both read as UTC
        // and converted to local time, so they compare correctly with now.
        DateTime dt = (date.Kind == DateTimeKind.Local) ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();

        // A future date gives a negative span, so secondDiff falls below 60 and a negative count
        // of seconds is shown.
        var ts = new TimeSpan(now.Ticks - dt.Ticks);

        // secondDiff holds rounded seconds. For example, 89.6 s gives 90, which skips both seconds
        // branches; minuteDiff rounds to 1, so "1 Minute Ago" shows.
        int secondDiff = (int)Math.Round(ts.TotalSeconds);
        int minuteDiff = (int)Math.Round(ts.TotalMinutes);

        if (secondDiff == 1)
            return $"{secondDiff} {Translate("Second")} {Translate("Ago")}";

        if (secondDiff < 60)
            return $"{secondDiff} {Translate("Seconds")} {Translate("Ago")}";

        if (minuteDiff == 1)
            return $"{minuteDiff} {Translate("Minute")} {Translate("Ago")}";

        // TotalMinutes is checked before rounding, so 59.6 minutes rounds to 60 yet still shows
        // "60 Minutes Ago".
        if (ts.TotalMinutes < 60)
            return $"{minuteDiff} {Translate("Minutes")} {Translate("Ago")}";

        // Today and Yesterday go by calendar date.
        if (dt.Date == now.Date) //today
            return Translate("Today") + " " + Translate("At") + " " + $"{dt:t}";

        if (dt.Date == now.Date.AddDays(-1))
            return Translate("Yesterday") + " " + Translate("At") + " " + $"{dt:t}";

        // Elapsed days are compared here, not calendar days, so a date 7 days and 1 hour back
        // falls through to the date formats.
        if (ts.TotalDays <= 7) //last week
        {
            string day = cu.DateTimeFormat.GetDayName(dt.DayOfWeek);
            return day + " " + Translate("At") + " " + $"{dt:t}";
        }

        // Persian puts the day before the month name, and other languages put the month first.
        string dayFormat = LanguageManager.CurrentLanguage.LanguageName == Languages.Persian ? "d MMM" : "MMM d";
        if (now.Year == dt.Year)
            return string.Format("{0:ddd, " + dayFormat + "}", dt) + " " + Translate("At") + " " + $"{dt:t}";

        return string.Format("{0:ddd, " + dayFormat + ", yyyy}", dt) + " " + Translate("At") + " " + $"{dt:t}";
    }

    private string Translate(string resourceName)
    {
        // The entry is cast to string, so a non-string entry throws an InvalidCastException.
        return (string)LanguageManager.CurrentLanguage.Entries[resourceName];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Conversion is one-way, and null passes no value back to the source.
        return null;
    }
}
