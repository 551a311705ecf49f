// Run-time stand-in for PresentationCore's RoutedEventArgs, ExecutedRoutedEventArgs and DragDropEffects: only the types,
// so that classes whose methods take a click's or a command's arguments (the profile handlers, the dashboard's run
// manager that a dashboard file keeps) or name drop effects (the ShakeIt containers' drag-drop interfaces) load under
// Mono in the tests.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }

    [Flags]
    public enum DragDropEffects
    {
        None = 0,
        Copy = 1,
        Move = 2,
        Link = 4,
    }
}

namespace System.Windows.Input
{
    public sealed class ExecutedRoutedEventArgs : RoutedEventArgs
    {
    }
}
