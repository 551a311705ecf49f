// Run-time stand-in for PresentationCore's UIElement: the base of the stand-in controls and windows, so that code
// asking whether an editor or a settings screen is visible (the RGB matrix driver skips updates when none is)
// runs under Mono in the tests. Nothing is ever shown here, so no element is visible.
namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public bool IsVisible => false;
    }
}
