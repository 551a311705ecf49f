// Stand-in for MahApps.Metro's MahApps.Metro.Controls.Dialogs namespace (outside library, not served):
// the parts import the namespace but call none of its members, so it holds no public type.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
