/*
 * Provides a modal window that edits a SplineFilter's curve in place and lets Cancel undo the
 * edits. The constructor sets up the plot and the curve-fitting choices, and records FilterSave
 * with JsonClone. Cancel puts FilterSave's control points back into the live filter; Save simply
 * closes, keeping the edits already made to Filter.
 */
using CurveFitting = SimHub.Plugins.GenericResponseFilters.CurveFitting;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.ResponseCurves;
using SimHub.Plugins.UI;
using System;
using System.Linq;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for SplineResponseCurveEditor.xaml
    /// </summary>
    public partial class SplineResponseCurveEditor : SHMetroWindow
    {
        public SplineFilter Filter { get; }
        public SplineFilter FilterSave { get; }

        public SplineResponseCurveEditor(SplineFilter filter) : this()
        {
            Filter = filter;
            RefreshModel();

            // With the title-bar close button disabled, the Save and Cancel buttons are left to
            // end the dialog.
            IsCloseButtonEnabled = false;
            ResizeMode = ResizeMode.NoResize;
            IsMaxRestoreButtonEnabled = false;

            // Maps each CurveFitting value to its name for the combo box.
            cbCurveFitting.ItemsSource = Enum.GetValues(typeof(CurveFitting)).Cast<CurveFitting>().ToDictionary(i => i, i => i.ToString());

            FilterSave = JsonExtensions.JsonClone(filter);
        }

        public void RefreshModel()
        {
            Plot1.Model = SplineResponseCurveHelper.GetEditableModel(Filter, this, 12);
        }

        public SplineResponseCurveEditor()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the edited points with those from FilterSave and points each one back to
            // the live filter before it is added.
            Filter.ControlPoints.Clear();
            foreach (var cp in FilterSave.ControlPoints)
            {
                cp.Filter = Filter;
                Filter.ControlPoints.Add(cp);
            }
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to write back, because edits were made on Filter itself.
            Close();
        }

        private void CbCurveFitting_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilds the plot so that a new curve-fitting choice shows at once.
            RefreshModel();
        }
    }
}
