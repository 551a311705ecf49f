/*
 * Extension methods that subscribe dimming effects to manager events and return the same manager,
 * so the calls can be chained after construction.
 */
using ProSwitchPanelSDK.ButtonEffects;
using ProSwitchPanelSDK.Conversions;
using System;
using System.Runtime.InteropServices;

namespace ProSwitchPanelSDK
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Unicode)]
    public static class ProSwitchPanelManagerExtensions
    {
        public static ProSwitchPanelManager WithStartupSequence(this ProSwitchPanelManager manager)
        {
            manager.DeviceConnected += (s, e) =>
            {
                DateTime startTime = DateTime.Now;
                for (int button = 0; button < 20; button++)
                {
                    // Starts are staggered 25 ms apart, so button 19 begins 475 ms after button 0.
                    manager.AddEffect(button, new DimmingEffect(startTime.AddMilliseconds(25 * button)));
                }
            };
            return manager;
        }

        public static ProSwitchPanelManager WithButtonPressedAnimation(this ProSwitchPanelManager manager)
        {
            manager.ButtonStateChanged += (s, e) =>
            {
                // Only presses add an effect; releases are ignored. The event's logical index is
                // passed straight on.
                if (e.Pressed) manager.AddEffect(e.ButtonIndex, new DimmingEffect());
            };
            return manager;
        }
    }
}
