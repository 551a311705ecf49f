// Run-time stand-in for PresentationCore's System.Windows.Media.Transform: only the type, which a dashboard item
// names for its skew (DrawableItem.RenderTransform), so that the dashboard models load and are read and written
// under Mono in the tests.
namespace System.Windows.Media
{
    public abstract class Transform
    {
    }
}
