// Stand-in for AvalonDock's themes (outside library, not served): a theme names the resource dictionary
// that styles the docking controls; the Vs2013 dark theme that the parts pick.
using System;

namespace AvalonDock.Themes
{
    public abstract class Theme
    {
        public abstract Uri GetResourceUri();
    }

    public class Vs2013DarkTheme : Theme
    {
        public override Uri GetResourceUri() => new Uri("/AvalonDock;component/Themes/Vs2013Dark.xaml", UriKind.Relative);
    }
}
