/*
 * Configures the generic SMC3 output for a family of two- and three-actuator platforms. It clears
 * the inherited review list and requires review of both connection and mapping. Its defaults and
 * warning resets keep actuator ordering marked done, with the motor parameter override off.
 */
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3OutputV2H3P3H2P2 : SMC3OutputV2<SMC3_V2OutputSettingsH3P3H2P2>
    {
        public SMC3OutputV2H3P3H2P2()
        {
            ReviewManager.Clear();
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);

            Comments = null;
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandDofReality.png";

        public override string Name => "DofReality M2 / MP2 / H2 / P2 / H3 / P3 (SMC3)";

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();

            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.EnableMotorsParametersOverride = false;
        }

        public override void ResetSetupWarnings()
        {
            // The ordering is marked done after the base reset so the flag stays set, whatever the
            // base call changed.
            base.ResetSetupWarnings();
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }
    }
}
