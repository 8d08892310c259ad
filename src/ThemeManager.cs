using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CalmeRel.Models;

namespace CalmeRel
{
    /// <summary>
    /// Holds the theme dictionaries under Themes/ and merges the chosen one into the application
    /// resources.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly string[] DictionaryNames = { "Light", "Dark" };

        private static List<ThemeDictionary> _availableThemes = new List<ThemeDictionary>();

        public static ThemeDictionary CurrentTheme { get; private set; }

        public static event Action ThemeChanged;

        public static void Initialize()
        {
            _availableThemes = DictionaryNames
                .Select(name => (ThemeDictionary)Application.LoadComponent(new Uri($"/CalmeRel;component/Themes/{name}.xaml", UriKind.Relative)))
                .ToList();
        }

        /// <summary>
        /// The event is raised only when notify is true.
        /// </summary>
        public static void ChangeTheme(Themes theme, bool notify)
        {
            var dictionary = _availableThemes.First(t => t.Theme == theme);

            var merged = Application.Current.Resources.MergedDictionaries;
            if (CurrentTheme != null)
                merged.Remove(CurrentTheme);
            merged.Add(dictionary);
            CurrentTheme = dictionary;

            if (notify)
                ThemeChanged?.Invoke();
        }
    }
}
