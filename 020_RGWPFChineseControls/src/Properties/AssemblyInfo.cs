using System.Windows;

// CharactersControl 与 CharacterStrokes 的默认模板在本程序集的 Themes/Generic.xaml
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
