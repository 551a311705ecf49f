/*
 * Drives a two-controller SMC3 platform whose boards report which side they sit on. It reuses the
 * generic SMC3 output, but builds each controller with true as the fourth constructor argument. It
 * pairs the controllers by reported side rather than by configured order, and writes the detected
 * ports back into the left and right settings. Its defaults and warning resets keep actuator
 * ordering marked as configured, and they turn the motor parameter override off.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.Core;
using SimHub.Plugins.Motion.Outputs.SMC3_V2.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3OutputH6P6 : SMC3OutputV2<SMC3_V2OutputSettingsH6P6>
    {
        public SMC3OutputH6P6()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);

            // This runs after the base constructor, so it replaces the comment text the base set.
            Comments = null;
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandDofReality.png";

        public override string Name => "DofReality H6 / P6 (SMC3)";

        protected override Smc3Controller CreateController(SerialPortWrapper port, bool log = false, Action<string> onLoggingWriteStarted = null, bool readControllerSettings = false)
        {
            return new Smc3Controller(port.Port, Settings.ForceResetAtConnection, 500000, true, log, onLoggingWriteStarted, readControllerSettings);
        }

        protected override CompositeSmc3Controller CreateAggregation(List<Smc3Controller> controllers)
        {
            // The first controller reporting Side 0 becomes left and the first reporting Side 1
            // becomes right. For example, COM4 reporting 0 and COM3 reporting 1 give left COM4 and
            // right COM3.
            var left = controllers.FirstOrDefault(i => i.Side == 0);
            var right = controllers.FirstOrDefault(i => i.Side == 1);

            if(left == null || right == null)
            {
                Logging.Current.Error("Controller " + CompleteName + ": could not find both a left and a right one, using user submitted order");
                // When either side is missing, the user's list order decides: the first entry
                // becomes left and the second becomes right.
                left = controllers[0];
                right = controllers[1];
            }

            if (left == null)
            {
                LastErrorMessage = "Controller " + CompleteName + " could not find left controller";
                MotionLogging.Current.Error(LastErrorMessage);
                ConnectionState = Contracts.OutputConnectionState.Failure;
                // On failure, both the current controller field and every created controller are
                // disposed, and null goes back to the caller.
                controller?.Dispose();
                controllers?.ForEach(i => i.Dispose());
                return null;
            }

            if (right == null)
            {
                LastErrorMessage = "Controller " + CompleteName + " could not find right controller";
                MotionLogging.Current.Error(LastErrorMessage);
                ConnectionState = Contracts.OutputConnectionState.Failure;
                controller?.Dispose();
                controllers?.ForEach(i => i.Dispose());
                return null;
            }

            var composite = new CompositeSmc3Controller();

            MotionLogging.Current.Info(CompleteName + ", controller on " + left.PortName + " is Left");
            // Left is registered before right, which fixes their order inside the composite.
            composite.Register(left);

            MotionLogging.Current.Info(CompleteName + ", controller on " + right.PortName + " is Right");
            composite.Register(right);

            // The detected port names are stored so the settings match what was found. In the
            // example above, SerialPortL becomes COM4 and SerialPortR becomes COM3.
            Settings.SerialPortL = left.PortName;
            Settings.SerialPortR = right.PortName;
            return composite;
        }

        public override void ResetSetupWarnings()
        {
            base.ResetSetupWarnings();
            // This is set after the base reset so ordering stays marked done, whatever the base
            // call changed.
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
        }

        public override void LoadDefaultSettings()
        {
            base.LoadDefaultSettings();

            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.EnableMotorsParametersOverride = false;
        }
    }
}
