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
        public static ApplicationTheme AppTheme
        {
            get
            {
                using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
                return key?.GetValue("AppsUseLightTheme") is int value && value == 0 ? ApplicationTheme.Dark : ApplicationTheme.Light;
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
