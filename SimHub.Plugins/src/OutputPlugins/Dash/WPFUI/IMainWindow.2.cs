/*
 * Three parameterless window commands: two open views named by the method, one restores the
 * window.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public interface IMainWindow
    {
        void ShowCarSettings();
        void ShowArduinoSetup();
        void Restore();
    }
}
