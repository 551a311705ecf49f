/*
 * User control for editing the MotionEffectsProfile in CurrentProfile. It adds, renames, deletes
 * and clones presets, and opens dialogs for stroke limits, the centre-of-rotation offset and gear
 * inputs. The preset buttons find their ProfilePreset through the clicked element's DataContext,
 * so they must sit in a template bound to a preset. The stroke and centre-of-rotation dialogs edit
 * the live settings object directly. A JSON snapshot taken first is written back when the dialog
 * ends without OK, so cancelling rolls the edits back.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.Motion.UI.Analyzer;
using SimHub.Plugins.Motion.UI.Configuration;
using SimHub.Plugins.Motion.UI.GeometryOverrides;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TaltaZa;

namespace SimHub.Plugins.Motion.UI
{
    public partial class ProfileSettings : UserControl
    {
        public static readonly DependencyProperty CurrentProfileProperty =
            DependencyProperty.Register(nameof(CurrentProfile), typeof(Simhub.Plugins.Motion.Settings.MotionEffectsProfile), typeof(ProfileSettings),
                new PropertyMetadata());

        public Simhub.Plugins.Motion.Settings.MotionEffectsProfile CurrentProfile
        {
            get { return (Simhub.Plugins.Motion.Settings.MotionEffectsProfile)GetValue(CurrentProfileProperty); }
            set { SetValue(CurrentProfileProperty, value); }
        }

        public ProfileSettings()
        {
            InitializeComponent();
        }

        private async void AddPreset(object sender, RoutedEventArgs e)
        {
            // Suggests "Tarmac" as the name and refuses an empty one. Nothing is added unless the
            // user confirms with OK.
            var dialog = new SimpleNameInput("Preset name") { Value = "Tarmac", AllowEmptyName = false };
            var result = await dialog.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                CurrentProfile.AddPreset(dialog.Value);
            }
        }

        private async void EditPreset_Click(object sender, RoutedEventArgs e)
        {
            // The preset comes from the DataContext of the button that raised the event.
            var currentPreset = (sender as FrameworkElement).GetDataContext<Simhub.Plugins.Motion.Settings.ProfilePreset>();

            var dialog = new SimpleNameInput("Preset name") { Value = currentPreset.Name, AllowEmptyName = false };
            var result = await dialog.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The rename is applied only on OK, so a cancelled edit leaves Name unchanged.
                currentPreset.Name = dialog.Value;
            }
        }

        private async void DeletePreset_Click(object sender, RoutedEventArgs e)
        {
            var currentPreset = (sender as FrameworkElement).GetDataContext<Simhub.Plugins.Motion.Settings.ProfilePreset>();
            // The preset is removed only after the user confirms the prompt with OK.
            var result = await SHMessageBox.Show("Are you sure you want to delete this preset?", "Delete preset", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                CurrentProfile.DeletePreset(currentPreset);
            }
        }

        private async void ClonePreset_Click(object sender, RoutedEventArgs e)
        {
            var Preset = (sender as FrameworkElement).GetDataContext<Simhub.Plugins.Motion.Settings.ProfilePreset>();

            // The name suggested for the copy adds " copy", so "Tarmac" becomes "Tarmac copy".
            var dialog = new SimpleNameInput("Duplicate preset") { Value = Preset.Name + " copy", AllowEmptyName = false };
            var result = await dialog.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The new preset holds only its name. Its values come from the loop below.
                var newPreset = new Simhub.Plugins.Motion.Settings.ProfilePreset() { Name = dialog.Value };

                CurrentProfile.ProfilePresets.Add(newPreset);

                // Each effect copies its own per-preset values from the source preset to the new
                // one, so every effect in the profile carries over to the copy.
                foreach (var item in CurrentProfile.Effects)
                {
                    item.CopyPreset(Preset, newPreset);
                }
            }
        }

        private async void EditStroke_Click(object sender, RoutedEventArgs e)
        {
            // Source is the live override object, and the dialog edits this same instance.
            var Source = CurrentProfile.ProfileSettings.ActuatorStrokeLimitAndOffsetOverride;
            // A JSON clone snapshots the current values before any edit so they can be restored.
            var original = Source.JsonCloneSimple<ActuatorStrokeLimitAndOffsetOverride>();
            var dialog = new StrokeOverrideDialog();
            dialog.ActuatorStrokeLimitAndOffsetOverride = Source;
            dialog.ActuatorStrokeLimitAndOffsetOverride.Geometry = Source.Geometry;
            var result = await dialog.ShowDialogAsync(this);

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                // PopulateObject writes the snapshot back onto the same instance instead of
                // replacing it, so references held elsewhere stay valid. Only members that go
                // through JSON are restored.
                JsonConvert.PopulateObject(original.ToJson(), Source);
            }
        }

        private async void EditCOR_Click(object sender, RoutedEventArgs e)
        {
            // Same snapshot-and-restore pattern as the stroke dialog, applied to the
            // centre-of-rotation offset.
            var Source = CurrentProfile.ProfileSettings.CenterOfRotationOffset;
            var original = Source.JsonCloneSimple<CenterOfRotationOffset>();
            var dialog = new COROverrideDialog { CenterOfRotationOffset = Source };
            var result = await dialog.ShowDialogAsync(this);

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                JsonConvert.PopulateObject(original.ToJson(), Source);
            }
        }

        private async void EditGearInputsList_Click(object sender, RoutedEventArgs e)
        {
            // Gear inputs are edited directly on MotionPluginSettings. The result is not checked
            // and no snapshot is taken, so edits stay whichever way the dialog closes.
            var dialog = new EditGearInputs() { MotionPluginSettings = CurrentProfile.Settings.MotionPluginSettings };
            await dialog.ShowDialogAsync(this);
        }
    }
}
