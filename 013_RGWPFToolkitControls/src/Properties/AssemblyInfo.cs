using System.Windows;
using System.Windows.Markup;

// Default control styles (TimeMeter) come from Themes/Generic.xaml in this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.rgwpf.com/toolkit", "RG.WPF.Toolkit.Controls")]
