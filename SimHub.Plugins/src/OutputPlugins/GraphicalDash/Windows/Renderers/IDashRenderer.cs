/*
 * A disposable dash window renderer: it takes the editor model (force defaults to false), is told
 * when initial placement is done, opens dev tools, and triggers actions.
 */
using System;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    public interface IDashRenderer : IDisposable
    {
        void SetCurrentModel(EditorModel model, bool force = false);

        void InitialPlacementDone();

        void OpenDevToolsWindow();

        void TriggerAction(DashActions dashActions);
    }
}
