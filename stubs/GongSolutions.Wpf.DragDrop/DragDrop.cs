// Stand-in for GongSolutions.Wpf.DragDrop (outside library, not served): marks the namespace; the types the
// parts use are in DropTarget.cs.
namespace GongSolutions.Wpf.DragDrop
{
    internal static class NamespaceMarker
    {
    }
}
