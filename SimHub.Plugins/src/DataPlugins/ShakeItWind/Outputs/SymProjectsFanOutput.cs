/*
 * Sends the center channel to a single-fan controller whose manager is created lazily on the first
 * Send. FinalizeOutput writes 0, disposes the manager and clears it, so a later Send starts a new
 * one.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class SymProjectsFanOutput : OutputBase
    {
        private SymProjectsFanControllerV2Manager? Output
        {
            get => _output;
            set
            {
                if (Equals(_output, value)) return;
                _output = value;
                OnPropertyChanged(nameof(Output));
            }
        }

        public override void FinalizeOutput()
        {
            Output?.Display(0);
            Output?.Dispose();
            Output = null;
        }

        public override void Send(OutputStatus status)
        {
            Output ??= new SymProjectsFanControllerV2Manager();
            Output.Display(status.Center);
        }

        /// <summary>
        /// Before the first Send, or after finalizing, this returns false rather than null.
        /// </summary>
        public override bool? IsConnected()
        {
            return Output?.IsConnected() == true;
        }

        private SymProjectsFanControllerV2Manager? _output;
    }
}
