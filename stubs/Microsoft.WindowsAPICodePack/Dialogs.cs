// Stand-in for the Windows API Code Pack (outside library, not served): the parts import the
// Microsoft.WindowsAPICodePack.Dialogs namespace but call none of its members, so it holds no public type.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
