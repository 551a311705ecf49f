/*
 * Holds the bindable state of an analyzer chart view: two chart data sets, two render controllers
 * that start unfrozen, the current zoom window and a point count. ChartZoom and TotalPoints raise
 * PropertyChanged only when the assigned value differs, so bound views refresh once per real
 * change.
 */
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using Simhub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Class is used as data view model, properties should be made serializable
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class AnalyzerChartModel : System.ComponentModel.INotifyPropertyChanged
    {
        private int totalPoints = 0;

        public ComponentChart Axis { get; } = new ComponentChart();

        public ComponentChart Zoom { get; } = new ComponentChart();

        public AdvancedChartRenderController ChartControllerTiny { get; } = new AdvancedChartRenderController() { Freeze = false };

        public AdvancedChartRenderController ChartControllerZoom { get; } = new AdvancedChartRenderController() { Freeze = false };

        private ChartZoom chartZoom = new ChartZoom();

        public AnalyzerChartModel()
        {
            // The zoom chart starts with its output point series hidden, while Axis keeps its
            // default visibility.
            Zoom.AxisOutputChartPoints.Visible = false;
        }

        public ChartZoom ChartZoom
        {
            get => chartZoom;
            set
            {
                // ChartZoom as shown does not override Equals, so this compares references:
                // assigning a different instance with identical values still raises the event.
                if (Object.Equals(chartZoom, value))
                {
                    return;
                }
                chartZoom = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ChartZoom)));
            }
        }

        public int TotalPoints
        {
            get => totalPoints;
            set
            {
                if (totalPoints == value)
                {
                    return;
                }
                totalPoints = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(TotalPoints)));
            }
        }

        /// <summary>
        /// Marks the compiler-generated delegate field so that subscribers, often views, are not
        /// serialized along with the model.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
