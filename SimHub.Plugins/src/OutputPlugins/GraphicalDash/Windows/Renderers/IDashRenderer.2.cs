/*
 * Disposable dash renderer: set the EditorModel, optionally forced, signal initial placement done,
 * open dev tools, trigger dash actions.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    public interface IDashRenderer : IDisposable
    {
        void SetCurrentModel(EditorModel model, bool force=false);

        void InitialPlacementDone();

        void OpenDevToolsWindow();

        void TriggerAction(DashActions dashActions);
    }
}
