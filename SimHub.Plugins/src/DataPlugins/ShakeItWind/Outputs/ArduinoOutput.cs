/*
 * Turns the centre, left and right wind levels into a shared twelve-slot array on
 * SerialDashPlugin, with one slot per channel, following each channel's role mapping. A slot is
 * null when its channel is unused or when the output is disabled. Levels are scaled by 2.55, so a
 * level of 100 becomes 255. IsConnected always reports null.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHub.Plugins.OutputPlugins.Dash;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class ArduinoOutput:AssignableWindOutputBase
    {
        /// <summary>
        /// Clears all twelve slots so that the shared array holds no stale wind values after
        /// shutdown.
        /// </summary>
        public override void FinalizeOutput()
        {
            for (int i = 0; i < 12; i++)
            {
                SerialDashPlugin.Wind[i] = null;
            }
        }
        public override bool? IsConnected()
        {
           return null;
        }

        public override void Send(OutputStatus status)
        {
            if (!IsEnabled)
            {
                for (int i = 0; i < 12; i++)
                {
                    SerialDashPlugin.Wind[i] = null;
                }
                return;
            }

            // GetMappings keeps the list at GetChannelCount entries, which is 12 unless
            // overridden, so indexing up to 11 matches this loop.
            var mappings = GetMappings();
            for (int i = 0; i < 12; i++)
            {
                var mapping = mappings[i];
                switch (mapping.Role)
                {
                    case Role.Unused:
                        SerialDashPlugin.Wind[i] = null;
                        break;
                    case Role.Center:
                        // The cast truncates: a level of 50 gives 127.5, which is stored as 127.
                        SerialDashPlugin.Wind[i] = (int)(status.Center * 2.55);
                        break;
                    case Role.Left:
                        SerialDashPlugin.Wind[i] = (int)(status.Left * 2.55);
                        break;
                    case Role.Right:
                        SerialDashPlugin.Wind[i] = (int)(status.Right * 2.55);
                        break;
                }
            }
        }
    }
}
