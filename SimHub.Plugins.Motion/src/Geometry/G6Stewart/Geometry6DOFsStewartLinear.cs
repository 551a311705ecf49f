/*
 * Linear-actuator variant of the Stewart base. It supplies its own name, preview, summary and help
 * text, the shared hexapod settings control and a linear configuration dialog, while all motion
 * handling stays in the base class.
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
    public class Geometry6DOFsStewartLinear :
        Geometry6DOFsStewartBase<Geometry6DofsStewartLinearSettings>
    {
        public override bool IsPrimaryGeometry => true;

        public override string Name => "6DOFs Linear Hexapod";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartLinearPreview.png";

        /// <summary>
        /// The stroke is shown without decimals, e.g. 150.4 becomes "Stroke 150mm".
        /// </summary>
        public override string SettingsResume => $"Stroke {Settings.ActuatorTotalStroke:0}mm";

        public override string GeometryComment => "This geometry, also called Stewart platform, uses six linear actuators to provide 6DOFs motion.";

        [JsonIgnore]
        public override Control SettingsControl => new LinearHexapodSettingsUI { Geometry = this };

        /// <summary>
        /// Has no warnings or running states of its own to reset.
        /// </summary>
        public override void ResetSetupWarnings() { }

        public override void ResetStatesBeforeStarting() { }

        /// <summary>
        /// Opens the dialog with a 1400 by 1100 start size; the returned task completes when
        /// ShowDialogWindowAsync's task does.
        /// </summary>
        public override async Task ShowConfigurationDialog(FrameworkElement frameworkElement)
        {
            var configurationDialog = new LinearHexapodConfigurationDialog();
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
