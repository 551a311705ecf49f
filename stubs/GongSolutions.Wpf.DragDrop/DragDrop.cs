// Stand-in for GongSolutions.Wpf.DragDrop (outside library, not served): the parts import the
// GongSolutions.Wpf.DragDrop namespace but call none of its members, so it holds no public type.
namespace GongSolutions.Wpf.DragDrop
{
    internal static class NamespaceMarker
    {
    }
}
