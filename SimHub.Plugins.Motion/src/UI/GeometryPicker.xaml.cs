/*
 * Dialog content for choosing the motion geometry. The user can build a selection in an
 * AccessoriesModel, import a geometry from a .shmotiongeometry JSON file, or pick hardware presets
 * in a nested PresetPicker. The OK button follows AccessoriesModel.IsValid(), which is checked
 * again after construction, after SetCurrentGeometry and on every PropertyChanged the model
 * raises. A file import skips the model: it puts the loaded geometry in GeometryImportResult and
 * closes with OK, so a caller can read the choice from either place.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using SimHub.Plugins.FileDialogs;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.UI.Configuration;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using TaltaZa;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for GeometryPicker.xaml
    /// </summary>
    public partial class GeometryPicker : SHDialogContentBase
    {
        /// <summary>
        /// Backs AccessoriesModel. The default is null, but the constructor always assigns a fresh
        /// model, so the property is non-null once construction has finished.
        /// </summary>
        public static readonly new DependencyProperty AccessoriesModelProperty =
             DependencyProperty.Register("AccessoriesModel", typeof(AccessoriesModel), typeof(GeometryPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty GeometriesProperty =
            DependencyProperty.Register("Geometries", typeof(ObservableCollection<IMotionGeometry>), typeof(GeometryPicker), new PropertyMetadata(null));

        /// <summary>
        /// Backs GeometryImportResult. It stays null unless a file import succeeds.
        /// </summary>
        public static readonly DependencyProperty GeometryImportResultProperty =
            DependencyProperty.Register("GeometryImportResult", typeof(ICompositeGeometry), typeof(GeometryPicker), new PropertyMetadata(null));

        /// <summary>
        /// Shows this content as a centred, resizable window and returns the DialogResult set when
        /// it closes.
        /// </summary>
        public async Task<System.Windows.Forms.DialogResult> Show(FrameworkElement owner)
        {
            return await ShowDialogWindowAsync(owner, new WindowOptions()
            {
                DialogOptions = DialogOptions.CenterPrimaryScreen | DialogOptions.Resizable,
                WindowStartWidth = 1000,
                WindowStartHeight = 9999
            });
        }

        public GeometryPicker()
        {
            InitializeComponent();
            ShowCancel = true;
            ShowOk = true;
            // OK starts disabled until the model exists and can be checked, a few lines below.
            IsOkEnabled = false;
            UseLimitedWidth = true;
            AccessoriesModel = new AccessoriesModel();
            // Subscribing before the first check means any later edit to the model turns OK on or
            // off without further calls.
            AccessoriesModel.PropertyChanged += AccessoriesModel_PropertyChanged;
            IsOkEnabled = AccessoriesModel.IsValid();
        }

        /// <summary>
        /// Preloads the model with an existing geometry and its composite. Validity is checked
        /// right away rather than waiting for a PropertyChanged from the model.
        /// </summary>
        public void SetCurrentGeometry(IMotionGeometry geometry, ICompositeGeometry compositeGeometry)
        {
            AccessoriesModel.SetCurrentGeometry(geometry, compositeGeometry);
            IsOkEnabled = AccessoriesModel.IsValid();
        }

        private void AccessoriesModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsOkEnabled = AccessoriesModel.IsValid();
        }

        public AccessoriesModel AccessoriesModel
        {
            get => (AccessoriesModel)GetValue(AccessoriesModelProperty);
            set => SetValue(AccessoriesModelProperty, value);
        }

        /// <summary>
        /// Only Geometry is null-checked, so SelectedGeometry must be set. A null Geometry gives
        /// null.
        /// </summary>
        public Type GeometryType => AccessoriesModel.SelectedGeometry.Geometry?.GetType();


        public ICompositeGeometry GeometryImportResult
        {
            get => (ICompositeGeometry)GetValue(GeometryImportResultProperty);
            set => SetValue(GeometryImportResultProperty, value);
        }
        private void ImportGeometryFromFile_Click(object sender, RoutedEventArgs e)
        {
            SHOpenFileDialog dialog = new SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new string[] { "SimHub" });
            {
                dialog.Filter = "Motion Output Setting (*.shmotiongeometry)|*.shmotiongeometry";
            }

            if (dialog.ShowDialog() == true)
            {
                // The null-conditional below covers a null result as well as a result with no
                // Geometry.
                var result = dialog.FileName.FromJsonFileOrDefault<Simhub.Plugins.Motion.Settings.MotionGeometrySettings>();

                // If the file gives no geometry, the dialog stays open and nothing changes.
                if (result?.Geometry != null)
                {
                    GeometryImportResult = result.Geometry;
                    // Clears any setup warnings the stored geometry carried before it is handed
                    // back.
                    GeometryImportResult.ResetSetupWarnings();
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
            }
        }
        /// <summary>
        /// Opens PresetPicker, seeded with the model's current presets. Only OK with at least one
        /// preset selected changes anything. Cancel or an empty selection keeps the existing
        /// presets.
        /// </summary>
        private async void PickPreset_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PresetPicker() { Presets = AccessoriesModel.Presets };
            dialog.SetSelectedPresets(AccessoriesModel.SelectedPresets);
            var result = await dialog.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK && dialog.SelectedPresets.Count != 0)
            {
                // Clearing and refilling the model's own collection keeps the same instance, so
                // anything bound to SelectedPresets sees the new items.
                AccessoriesModel.SelectedPresets.Clear();

                foreach (var hardwarePreset in dialog.SelectedPresets)
                {
                    AccessoriesModel.SelectedPresets.Add(hardwarePreset);
                }
                Dialog.SimulateOk();
            }
        }
    }
}
