/*
 * Drives a two-channel wind box through a NitroConceptsImmersionWindBoxManager that is created on
 * the first Send. Its two mappings default to Left and Right. Each Send passes the left and right
 * levels divided by 100, so 75 becomes 0.75. OutputConnected mirrors the manager's connection
 * after every send and after shutdown.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class NitroConceptsImmersionWindBox:AssignableWindOutputBase
    {
        private NitroConceptsImmersionWindBoxManager _output;
        private bool _outputConnected;

        public override bool? IsConnected()
        {
            // Reports false, not null, when no manager exists yet.
            return Output?.IsConnected() ?? false;
        }

        protected override ChannelMapping CreateMapping(int idx)
        {
            switch (idx)
            {
                case 0:
                    return new ChannelMapping() { Role = Role.Left };
                case 1:
                    return new ChannelMapping() { Role = Role.Right };
                default:
                    return base.CreateMapping(idx);
            }
        }
        /// <summary>
        /// Limits the inherited mapping list to two entries.
        /// </summary>
        protected override int GetChannelCount() => 2;

        private NitroConceptsImmersionWindBoxManager Output
        {
            get => _output;
            set
            {
                if (Equals(_output, value)) return;
                _output = value;
                OnPropertyChanged();
            }
        }

        public bool OutputConnected
        {
            get => _outputConnected;
            private set
            {
                if (_outputConnected == value) return;
                _outputConnected = value;
                OnPropertyChanged();
            }
        }

        public override void FinalizeOutput()
        {
            // Shows an empty value array before the manager is disposed, and OutputConnected is
            // then reset to false.
            Output?.Display(new double[0]);
            Output?.Dispose();
            Output = null;
            OutputConnected = false;
        }

        public override void Send(OutputStatus status)
        {
            Output = Output ?? new NitroConceptsImmersionWindBoxManager();
            Output.Display(new[]{status.Left/100d,status.Right/100d});
            // Comparing with true turns a null connection state into false.
            OutputConnected = IsConnected() == true;
        }
    }
}
