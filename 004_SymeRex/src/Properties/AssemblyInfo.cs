using System.Windows;

// The default styles of the controls (ELTAVELOutlookBar) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
