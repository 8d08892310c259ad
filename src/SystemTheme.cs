using System;
using Microsoft.Win32;

namespace CalmeRel
{
    /// <summary>
    /// Windows' app theme setting (Personalize\AppsUseLightTheme), and a notice when it changes.
    /// </summary>
    public static class SystemTheme
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private static ApplicationTheme _lastTheme = AppTheme;

        public static event EventHandler ThemeChanged;

        static SystemTheme()
        {
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        /// Light when the setting is missing, as Windows treats it.
        /// </summary>
        public static ApplicationTheme AppTheme => AppsUseLightTheme == 0 ? ApplicationTheme.Dark : ApplicationTheme.Light;

        /// <summary>
        /// Whether Windows holds an app theme setting at all.
        /// </summary>
        public static bool HasAppTheme => AppsUseLightTheme != null;

        private static int? AppsUseLightTheme
        {
            get
            {
                using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
                return key?.GetValue("AppsUseLightTheme") as int?;
            }
        }

        private static void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            var theme = AppTheme;
            if (theme == _lastTheme)
                return;

            _lastTheme = theme;
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
