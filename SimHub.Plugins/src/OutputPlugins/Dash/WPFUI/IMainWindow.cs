/*
 * A main window that can show car settings or Arduino setup, and restore itself.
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
