/*
 * Drives the single-channel fan controller manager from the Center value, creating the manager on
 * the first send and shutting it down on finalize.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using System.CodeDom.Compiler;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class SymProjectsFanOutput : OutputBase
    {
        private SymProjectsFanControllerV2Manager Output { get; set; }
        public override void FinalizeOutput()
        {
            // Fans are set to zero before disposal, and the null reset lets the next Send create a
            // fresh manager.
            Output?.Display(0);
            Output?.Dispose();

            Output = null;
        }

        public override void Send(Settings.OutputStatus status)
        {
            Output = Output ?? new SymProjectsFanControllerV2Manager();


            Output.Display(status.Center);
        }

        public override bool? IsConnected() => Output?.IsConnected() ?? false;
    }
}
