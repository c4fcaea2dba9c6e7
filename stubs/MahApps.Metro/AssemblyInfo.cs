// Stand-in for the MahApps.Metro 1.x UI library, written for this build: the XAML namespace the pages use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]
