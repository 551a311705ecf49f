// Stand-in for Xceed.Wpf.Toolkit (outside library, not served): the parts import the Xceed.Wpf.Toolkit
// namespace but call none of its members, so it holds no public type.
namespace Xceed.Wpf.Toolkit
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    internal static class NamespaceMarker
    {
    }
}

