// Stand-in for MahApps.Metro's MetroWindow (outside WPF control library, not served): a plain WPF
// window, so windows declared as Controls:MetroWindow in XAML open as ordinary windows.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
