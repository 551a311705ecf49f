/*
 * An SMC3 V2 motion output profile that sets which setup review steps apply and keeps actuator
 * ordering marked as configured, both when defaults load and when setup warnings reset.
 */
using SimHub.Plugins.Motion.Setup.Review;
using System.Drawing.Imaging;
namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3OutputNJMotionEvoLegacy : SMC3OutputV2<SMC3_V2OutputSettingsNJMotionEvoLegacy>
    {
        public SMC3OutputNJMotionEvoLegacy()
        {
            // Clearing first drops any review keys registered earlier, so only connection
            // (required) and mapping (optional) stay.
            ReviewManager.Clear();
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
            Comments = null;
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandNJMotion.png";

        public override string Name => "NJMotion Evo (SMC3)";

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.EnableMotorsParametersOverride = false;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
            // Set again after the base reset, so the ordering step stays marked done.
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }
    }
}
