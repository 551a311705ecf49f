/*
 * Button behavior that hands its selected action A, B, C or D to the owner's editor as a received
 * command, and offers a DashActionEditor bound to its settings.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class TriggerDashActionBehavior : ScreenBehaviorBase<DashActionSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null) {
                // The owner or its editor may be null; either one stops the call.
                bib.Owner?.Editor?.Instance_CommandReceived(Settings.Action);
            }
        }

        public override string GetBehaviorName()
        {
            return "Trigger a dash action (A/B/C/D)";
        }

        [JsonIgnore]
        public override Control EditControl
        {
            get
            {
                return new DashActionEditor() { DataContext = this.Settings };
            }
        }
    }
}
