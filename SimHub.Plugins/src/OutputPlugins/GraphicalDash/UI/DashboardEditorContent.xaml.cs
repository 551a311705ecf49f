/*
 * Code-behind for the dashboard editor surface. When the DataContext becomes an EditorModel, the
 * control registers itself as that model's EditorHost; on its first load it fits the zoom slider
 * to the dashboard and caps it at 1. Button handlers reset the zoom, toggle the selected item's
 * freeze flag through the model's undoable commands, clear the strict isolation warning flag, and
 * open a properties dialog for the active document.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

    /// <summary>
    /// Logique d'interaction pour DashboardEditorContent.xaml
    /// </summary>
    public partial class DashboardEditorContent : UserControl
    {
        public DashboardEditorContent()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.DashboardEditorContent_DataContextChanged;
            this.Loaded += this.DashboardEditorContent_Loaded;
        }

        private void DashboardEditorContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the fit-and-cap zoom run only on the first Loaded event,
            // not every time the control is reattached to the visual tree.
            this.Loaded -= this.DashboardEditorContent_Loaded;
            // Forces a layout pass so the ActualWidth and ActualHeight read by zoomFit_Click hold
            // real sizes rather than the zeros of an unmeasured control.
            this.UpdateLayout();
            this.zoomFit_Click(null, null);
            // A fit can exceed 1 when the dashboard is smaller than the view; capping keeps the
            // initial zoom at 100% or less, while the fit button alone may still enlarge.
            this.sliderZoom.Value = Math.Min(this.sliderZoom.Value, 1);
        }

        private void DashboardEditorContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is EditorModel model)
            {
                model.EditorHost = this;
            }
        }

        private void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the ScrollViewer from scrolling on its own when a
            // child asks to be brought into view.
            e.Handled = true;
        }

        private void zoomReset_Click(object sender, RoutedEventArgs e)
        {
            this.sliderZoom.Value = 1;
        }

        private void zoomFit_Click(object sender, RoutedEventArgs e)
        {
            var w = this.grdcontent.ActualWidth;
            var h = this.grdcontent.ActualHeight;
            var model = this.GetDataContext<EditorModel>();
            // Takes the smaller of the horizontal and vertical ratios after a 70 pixel margin. For
            // example, a 1070x770 viewer and an 800x480 dashboard give min(1000/800, 700/480) =
            // min(1.25, 1.46) = 1.25.
            this.sliderZoom.Value = Math.Min((this.svEditor.ActualWidth - 70) / (model.Dashboard.BaseWidth), (this.svEditor.ActualHeight - 70) / (model.Dashboard.BaseHeight));
        }

        public DashHostBase Host => this.dHost;

        private void btnUnlockItem_Click(object sender, RoutedEventArgs e)
        {
            EditorModel model = this.GetDataContext<EditorModel>();
            using (model.Commands.UndoGroup())
            {
                var selectedItem = model.Dashboard.SelectedScreen.SelectedItem as DrawableItem;
                // The undo group wraps a command that records the setter, the current flag and its
                // negation, so the toggle can be undone as one step.
                model.Commands.ItemChangePropertyValue((x) => selectedItem.IsFreezedEx = (bool)x, selectedItem.IsFreezedEx, !selectedItem.IsFreezedEx);
            }
        }

        internal void FocusEditor()
        {
            dHost?.dhc?.Focus();
        }

        private void dontwarnIsolation_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<EditorModel>().Dashboard.UseStrictJSIsolationWarning = false;
        }

        private void editProperties_Click(object sender, RoutedEventArgs e)
        {
            var propertiesDialog = new DashboardProperties() { 
                DataContext = SimHub.Plugins.OutputPlugins.GraphicalDash.Dock.Workspace.This.ActiveDocument.Model
            };
            propertiesDialog.ShowDialogWindow(this);
        }
    }
}
