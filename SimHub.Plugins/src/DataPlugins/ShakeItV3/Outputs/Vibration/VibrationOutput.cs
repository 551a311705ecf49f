/*
 * Non-audio output with no editor or title controls. IsAudio is fixed to false whatever OutputMode
 * is set, and every other setting comes from OutputBase.
 */
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Vibration
{
    [Loc.Translate]
    public class VibrationOutput : OutputBase
    {
        [JsonIgnore()]
        public override bool IsAudio
        {
            get
            {
                return false;
            }
        }

        protected override UserControl GetEditControl()
        {
            return null;
        }

        protected override UserControl GetTitleControl()
        {
            return null;
        }
    }
}
