// Stand-in for HelixToolkit.Wpf: the XAML namespace that the parts' XAML uses for it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
