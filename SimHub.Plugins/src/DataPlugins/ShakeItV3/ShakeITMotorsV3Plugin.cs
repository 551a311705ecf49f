/*
 * Declares the motors and fans plugin, which reuses the shared ShakeIt base with vibration output
 * and adds no behavior of its own.
 */
using WelraLix;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations;
using GameReaderCommon;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    [PluginName("ShakeIt Motors")]
    [PluginAuthor("SimHub")]
    [PluginDescription("Provide ShakeIt (tactile feedback) features for motors and fans")]
    [CertifiedPlugin()]
    public class ShakeITMotorsV3Plugin : ShakeITV3PluginBase<VibrationOutputManager, ShakeItSettings<VibrationOutputManager>>
    {
        /// <summary>
        /// Differs from the bass shaker constructor only in its settings key and localized title.
        /// </summary>
        public ShakeITMotorsV3Plugin() : base("ShakeITMotors", SLoc.GetValue("ShakeItSettings_MotorsOutput", null), false)
        {
        }
    }
}
