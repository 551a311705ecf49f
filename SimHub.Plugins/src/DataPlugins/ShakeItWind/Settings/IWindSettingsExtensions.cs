/*
 * Extension helpers that report a setting's gain or change its activation through the message
 * object from GetMessage(). Each activation change sets IsEnabled first and only then calls
 * ShowStatusNotification, so the text sent ("Enabled" or "Muted") always matches the new state.
 */
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public static class IWindSettingsExtensions
    {
        public static void ShowGainMessage(this IWindSettings settings)
        {
            // The text is the gain rounded to a whole number plus "%", e.g. 42.6 gives "43%"
            // (Math.Round rounds halves to even, so 42.5 gives "42"); the raw gain and the bounds
            // 0 and 100 are passed separately.
            settings.GetMessage().Trigger($"{Math.Round(settings.GetGain())}%", settings.GetGain(), 0, 100);
        }
        public static void ShowStatusNotification(this IWindActivation settings)
        {
            settings.GetMessage().Trigger(settings.IsEnabled ? "Enabled" : "Muted");
        }
        public static void Disable(this IWindActivation settings)
        {
            settings.IsEnabled = false;
            settings.ShowStatusNotification();
        }
        public static void Enable(this IWindActivation settings)
        {
            settings.IsEnabled = true;
            settings.ShowStatusNotification();
        }
        public static void ToggleActivation(this IWindActivation settings)
        {
            settings.IsEnabled = !settings.IsEnabled;
            settings.ShowStatusNotification();
        }
    }
}
