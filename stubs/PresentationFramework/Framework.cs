// Run-time stand-in for the Windows-only PresentationFramework (WPF), so the program's code can run under
// Mono in the tests: the design-mode check that the localisation provider makes (never in a designer here),
// the message box that the UDP port check names (shows nothing; answers OK), and the FrameworkElement
// type that the licence manager's stored delegates name (a type only, so that class loads), and the Control
// and UserControl types of a plugin's settings screen, the TabItem of a game's configuration tabs, and the
// Thickness that a LED module's colour manager keeps as a field, and the Window that the LED drivers keep their
// editor in (types only, so those classes load; a content control holds its content, and a window closes as a
// no-op, none being shown here); the Application that the web server's start names for its error message
// (none runs here: Current is null); the ThemeInfo attribute that an assembly with its own default styles
// carries (so reading that assembly's attributes, as the JSON serializer does, finds the type).
namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(System.Windows.DependencyObject element)
        {
            return false;
        }
    }
}

namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
    }

    public class FrameworkElement : UIElement
    {
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }

    public enum MessageBoxImage
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class HeaderedContentControl : ContentControl
    {
    }

    public class TabItem : HeaderedContentControl
    {
    }
}

namespace System.Windows
{
    public class Window : System.Windows.Controls.ContentControl
    {
        public void Close()
        {
        }
    }

    public enum ResourceDictionaryLocation
    {
        None = 0,
        SourceAssembly = 1,
        ExternalAssembly = 2,
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }

    public class Application
    {
        public static Application Current => null;

        public System.Windows.Threading.Dispatcher Dispatcher { get; }

        public Window MainWindow { get; set; }
    }
}
