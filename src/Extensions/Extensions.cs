using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace CalmeRel.Extensions
{
    public static class Extensions
    {
        private static readonly Random Random = new Random();

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

        public static bool HasValue(this string text) => !string.IsNullOrWhiteSpace(text);

        public static T RandomElement<T>(this IList<T> items) => items[Random.Next(items.Count)];

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Kills the process, ignoring one that has already exited or can't be killed.
        /// </summary>
        public static bool TryKill(this Process process)
        {
            try
            {
                process.Kill();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The text of the key in the current language, or the key itself when it has none.
        /// </summary>
        public static string FromDictionary(this string key)
        {
            var entries = LanguageManager.CurrentLanguage?.Entries;
            return entries != null && entries.TryGetValue(key, out var text) && text is string value ? value : key;
        }

        /// <summary>
        /// Writes the digits of one culture's script in another's, for example ۱۲ as 12.
        /// </summary>
        public static string ConvertDigitChar(string text, CultureInfo from, CultureInfo to)
        {
            var fromDigits = from.NumberFormat.NativeDigits;
            var toDigits = to.NumberFormat.NativeDigits;
            for (var digit = 0; digit < 10; digit++)
                text = text.Replace(fromDigits[digit], toDigits[digit]);
            return text;
        }

        public static Dictionary<string, object> CastToDictionary(this ResourceDictionary dictionary)
        {
            return dictionary.Keys.Cast<object>().ToDictionary(key => key.ToString(), key => dictionary[key]);
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, one a line.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
                messages.Add(current.Message);
            return string.Join(Environment.NewLine, messages);
        }
    }
}
