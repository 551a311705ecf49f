// Compile-time names of the WindowsBase types that the parts, the tests and the run-time stand-ins name and that
// Mono's WindowsBase holds: empty shells (kind and members do not matter to a type forward), so the WindowsBase
// run-time stand-in can forward each name to Mono's assembly.
namespace System.ComponentModel
{
    public delegate void CurrentChangingEventHandler();
    public class GroupDescription { }
    public interface ICollectionView { }
    public class SortDescriptionCollection { }
}

namespace System.Windows
{
    public delegate void CoerceValueCallback();
    public class DependencyObject { }
    public class DependencyProperty { }
    public struct DependencyPropertyChangedEventArgs { }
    public delegate void DependencyPropertyChangedEventHandler();
    public class DependencyPropertyKey { }
    public class Freezable { }
    public struct Int32Rect { }
    public struct Point { }
    public delegate void PropertyChangedCallback();
    public class PropertyMetadata { }
    public struct Rect { }
    public struct Size { }
    public delegate void ValidateValueCallback();
    public struct Vector { }
}

namespace System.Windows.Input
{
    public enum FocusNavigationDirection { }
    public enum Key { }
    public static class KeyInterop { }
    public enum ModifierKeys { }
    public class TraversalRequest { }
}

namespace System.Windows.Interop
{
    public static class ComponentDispatcher { }
    public interface IKeyboardInputSink { }
    public interface IKeyboardInputSite { }
    public struct MSG { }
    public delegate void ThreadMessageEventHandler();
}

namespace System.Windows.Markup
{
    public class InternalTypeHelper { }
}

namespace System.Windows.Media
{
    public struct Matrix { }
}

namespace System.Windows.Threading
{
    public class Dispatcher { }
    public class DispatcherFrame { }
    public class DispatcherObject { }
    public class DispatcherOperation { }
    public enum DispatcherOperationStatus { }
    public enum DispatcherPriority { }
    public struct DispatcherProcessingDisabled { }
    public class DispatcherTimer { }
}
