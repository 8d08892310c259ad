using System.Windows;

// Generic.xaml (Themes/Generic.xaml) in this assembly holds the default styles of the custom
// controls; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
