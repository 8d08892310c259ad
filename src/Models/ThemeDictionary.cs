/*
 * A resource dictionary that exposes its "Theme" entry as a typed Themes value.
 */
using System.Collections.Generic;
using System.Windows;

namespace CalmeRel.Models;

public class ThemeDictionary : ResourceDictionary
{
    public Dictionary<string, object> Entries => this.CastToDictionary();
    public Themes Theme => (Themes)Entries["Theme"];
}
