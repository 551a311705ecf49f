/*
 * WPF renderer that shows a dashboard through the DashHostRendering base. It binds its shown
 * screen to the current EditorModel, and it starts and stops each model as that model is swapped
 * in and out.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Data;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    public class WPFRenderer : DashHostRendering, IDashRenderer
    {
        private EditorModel currentModel;
        public WPFRenderer()
        {
            Visibility = Visibility.Hidden;
            SnapsToDevicePixels = true;
        }

        public void Dispose()
        {
            currentModel?.Stop();
        }

        public void InitialPlacementDone()
        {
            Visibility = Visibility.Visible;
        }

        public void OpenDevToolsWindow()
        {
        }

        public void SetCurrentModel(EditorModel model, bool force)
        {
            if (currentModel != null)
            {
                currentModel?.Stop();
                // The old binding is dropped and the control hidden before the switch. It stays
                // hidden until InitialPlacementDone is called again.
                BindingOperations.ClearBinding(this, ShownScreenProperty);
                Visibility = Visibility.Hidden;
            }
            if (model != null)
            {
                // Binding to the model's Dashboard.SelectedScreen makes screen changes on the
                // model appear here without any further calls.
                var binding = new Binding("Dashboard.SelectedScreen")
                {
                    Source = model
                };
                SetBinding(ShownScreenProperty, binding);
            }
            currentModel = model;
            currentModel?.Start();
        }

        public void TriggerAction(DashActions dashActions)
        {
            currentModel?.Instance_CommandReceived(dashActions);
        }
    }
}
