// Stand-in for the Xceed WPF toolkit, written from this program's callers: maps the toolkit's XAML namespace
// (xmlns:xctk) onto the controls in this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
