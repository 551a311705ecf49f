/*
 * Wind device whose output is a GenericWindBoxManager. It saves the base class's three settings
 * blocks plus the output's Pid, Vid and FanCombo, and restores them on load.
 */
using Newtonsoft.Json.Linq;

using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

using System.Collections.Generic;

using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class StandardWindDevice : WindDevice
    {
        public StandardWindDevice(GenericWindBoxManager output) : base(output)
        {
            Output = output;
        }


        public GenericWindBoxManager Output { get; }



        /// <summary>
        /// Built separately from the base version rather than calling it, so any key added to
        /// WindDevice.GetSettings must be added here too.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(new Dictionary<string, JToken>
                {
                    { "WindSettings", JToken.FromObject(WindBaseAdapter.Settings) },
                    { "OutputSettings", JToken.FromObject(WindBaseAdapter.OutputSettings) },
                    { "ControlsSettings", JToken.FromObject(WindBaseAdapter.ControlSettings) },
                    { "Pid", Output.Pid },
                    { "Vid", Output.Vid },
                    { "FanCombo", (int)Output.FanCombo },

                });
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            base.SetSettings(settings, isDefault);
            var entries = settings?.ToObject<Dictionary<string, JToken>>();
            // Missing keys give a Pid of 0, a Vid of 0 and the default FanCombo.
            var pid = entries?.GetValueOrDefault("Pid")?.ToObject<int>() ?? 0;
            var vid = entries?.GetValueOrDefault("Vid")?.ToObject<int>() ?? 0;
            var fanCombo = entries?.GetValueOrDefault("FanCombo")?.ToObject<FanCombo>() ?? default(FanCombo);
            Output.FanCombo = fanCombo;
            Output.Pid = pid;
            Output.Vid = vid;

            // Runs again after the identifiers change, since the base call already ran it before
            // they were set.
            SetVisibleChannels(WindBaseAdapter.Settings);
        }

        /// <summary>
        /// Applies identifiers directly without going through JSON, then refreshes the channel
        /// flags in the same way.
        /// </summary>
        public void SetInfos(int Pid, int Vid, FanCombo FanCombo)
        {
            Output.FanCombo = FanCombo;
            Output.Pid = Pid;
            Output.Vid = Vid;

            SetVisibleChannels(WindBaseAdapter.Settings);
        }
    }
}
