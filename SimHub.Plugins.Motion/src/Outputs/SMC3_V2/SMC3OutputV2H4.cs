/*
 * Configures the generic SMC3 output for a four-actuator platform whose fourth axis is sent
 * separately. On each update, after the normal targets are set, it reads axis 3 and queues it as
 * extra actuator 'Y' on the first sub-controller before the base writes the targets.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.Core;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3OutputV2H4 : SMC3OutputV2<SMC3_V2OutputSettingsH4P4>
    {
        public SMC3OutputV2H4()
        {
            ReviewManager.Clear();
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);

            Comments = null;
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandDofReality.png";

        public override string Name => "DofReality H4 / P4 (SMC3)";

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();

            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.EnableMotorsParametersOverride = false;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        /// <summary>
        /// Runs between SetTargetsRelative and WriteTargets in the base update. The casts make it
        /// do nothing when the controller isn't a composite or its first entry isn't an
        /// Smc3Controller.
        /// </summary>
        protected override void OnUpdateInternal(CompositeGeometryResult geometryResult, SMC3_V2OutputSettingsH4P4 currentSettings)
        {
            // Axis index 3 is the fourth axis, and it is read with the two extra arguments false
            // and 0.
            double swayPositionRaw = GetAxisValue(geometryResult, 3, currentSettings, false, 0);

            ((controller as CompositeSmc3Controller)?.GetController(0) as Smc3Controller)?.EnqueueExtraActuator('Y', swayPositionRaw);
        }
    }
}
