using System.Windows;

// Generic.xaml under Themes/ holds the default templates of this assembly's templated controls.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

