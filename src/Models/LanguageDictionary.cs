/*
 * A WPF ResourceDictionary for one language that exposes its culture, fonts, sizes, style and text
 * direction as typed properties read by fixed keys. Each read calls CastToDictionary again and
 * casts the value, so a missing key or a wrong type fails only when the property is read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace CalmeRel.Models;

public class LanguageDictionary : ResourceDictionary
{
    public Dictionary<string, object> Entries => this.CastToDictionary();
    public CultureInfo Culture => new((string)Entries["Culture"]);
    public string CountryCode => (string)Entries["CountryCode"];
    public Languages LanguageName => (Languages)Entries["LanguageName"];
    public FontFamily FontRegular => (FontFamily)Entries["FontRegular"];
    public Style TextStyle14_Medium => (Style)Entries["TextStyle14_Medium"];
    public FontFamily FontMedium => (FontFamily)Entries["FontMedium"];
    public double FontSize => (double)Entries["FontSize"];
    public double FontSizeRegular => (double)Entries["FontSizeRegular"];
    public FlowDirection Direction => (FlowDirection)Entries["Direction"];
}
