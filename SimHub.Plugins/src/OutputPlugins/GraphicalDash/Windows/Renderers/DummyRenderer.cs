/*
 * Placeholder IDashRenderer built on a Border. Every member does nothing except
 * InitialPlacementDone, which makes the renderer visible with a solid green background.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    /// <summary>
    /// It has no content, model or action handling, so switching models or triggering actions shows
    /// nothing.
    /// </summary>
    public class DummyRenderer : Border, IDashRenderer
    {
        public DummyRenderer()
        {
        }

        public void Dispose()
        {
        }

        public void InitialPlacementDone()
        {
            Visibility = System.Windows.Visibility.Visible;
            Background = new SolidColorBrush(Colors.Green);
        }

        public void OpenDevToolsWindow()
        {

        }

        public void SetCurrentModel(EditorModel model, bool force)
        {
        }

        public void TriggerAction(DashActions dashActions)
        {
        }
    }
}
