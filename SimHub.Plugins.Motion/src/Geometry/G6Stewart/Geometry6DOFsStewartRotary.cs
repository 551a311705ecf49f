/*
 * Rotary-actuator variant of the Stewart base, where each actuator turns a crank that drives a
 * rod. It provides its own name, preview, summary and help text, and a rotary configuration
 * dialog, while settings editing reuses the linear hexapod settings control. Its motion
 * compensation panel holds only a message pointing to the seat position in the geometry settings.
 */
using SimHub.Plugins.Motion.Geometry.G6Stewart.UI;
using System.Windows.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using SimHub.Plugins.UI;
using TaltaZa;


namespace SimHub.Plugins.Motion.Geometry.G6Stewart
{
    public class Geometry6DOFsStewartRotary :
        Geometry6DOFsStewartBase<Geometry6DofsStewartRotarySettings>
    {
        public override bool IsPrimaryGeometry => true;

        public override string Name => "6DOFs Rotary Hexapod";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";

        /// <summary>
        /// Values are rounded to whole numbers; for example, crank 100, rod 300 and angle 30 give
        /// "Crank 100mm, Rod 300mm, Center angle 30°".
        /// </summary>
        public override string SettingsResume => $"Crank {Settings.CrankLength:0}mm, Rod {Settings.RodLength:0}mm, Center angle {Settings.CrankCenterAngle:0}°";

        public override string GeometryComment => "This geometry, also called Stewart platform, uses six rotary actuators to provide 6DOFs motion. The linear movement is achieved using a crank and rod mechanism.";

        [JsonIgnore]
        public override Control SettingsControl => new LinearHexapodSettingsUI { Geometry = this };

        /// <summary>
        /// Builds a new centered label on each read.
        /// </summary>
        public override Control MCSettingsControl => new Label() { HorizontalAlignment = HorizontalAlignment.Center , Content = "Please review stewart seat position in the geometry settings" };

        public override void ResetSetupWarnings() { }

        public override void ResetStatesBeforeStarting() { }
        /// <summary>
        /// Uses the same 1400 by 1100 window options as the linear variant, but opens the rotary
        /// dialog.
        /// </summary>
        public override async Task ShowConfigurationDialog(FrameworkElement frameworkElement)
        {
            var configurationDialog = new RotaryHexapodConfigurationDialog();
            configurationDialog.SetGeometry(this);
            await configurationDialog.ShowDialogWindowAsync(frameworkElement, new SHDialogContentBase.WindowOptions()
            {
                DialogOptions = DialogOptions.None,
                WindowStartWidth = 1400,
                WindowStartHeight = 1100,
            });
        }
    }
}
