using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CalmeRel.Models;

namespace CalmeRel
{
    /// <summary>
    /// Holds the language dictionaries under Languages/ and merges the chosen one into the
    /// application resources. CurrentLanguage stays null until a language is chosen.
    /// </summary>
    public static class LanguageManager
    {
        private static readonly string[] DictionaryNames = { "English", "Persian" };

        public static List<LanguageDictionary> AvailableLanguages { get; private set; } = new List<LanguageDictionary>();

        public static LanguageDictionary CurrentLanguage { get; private set; }

        public static event Action LanguageChanged;

        public static void Initialize()
        {
            AvailableLanguages = DictionaryNames
                .Select(name => (LanguageDictionary)Application.LoadComponent(new Uri($"/CalmeRel;component/Languages/{name}.xaml", UriKind.Relative)))
                .ToList();
        }

        /// <summary>
        /// A language with no dictionary, such as None, leaves the current one in place. The event
        /// is raised only when notify is true.
        /// </summary>
        public static void ChangeLanguage(Languages language, bool notify)
        {
            var dictionary = AvailableLanguages.FirstOrDefault(l => l.LanguageName == language);
            if (dictionary == null)
                return;

            var merged = Application.Current.Resources.MergedDictionaries;
            if (CurrentLanguage != null)
                merged.Remove(CurrentLanguage);
            merged.Add(dictionary);
            CurrentLanguage = dictionary;

            if (notify)
                LanguageChanged?.Invoke();
        }
    }
}
