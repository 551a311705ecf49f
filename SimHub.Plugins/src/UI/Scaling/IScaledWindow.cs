/*
 * Contract for windows that report the UI scale factor applied to their content.
 */
namespace SimHub.Plugins.UI.Scaling
{
    public interface IScaledWindow
    {
        double GetScale();
    }
}
