/*
 * Button behavior that sends the owner to the screen named in its settings and can disable the
 * button while that screen is shown. Update does the comparison, and GetControlledProperties
 * declares IsEnabled only when that option is on.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class GotoScreenBehavior : ScreenBehaviorBase<ScreenTargetSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null)
            {
                // The target id and the clear-history flag are both read from the settings at
                // click time.
                bib.Owner?.GotoScreen(Settings.ScreenId, Settings.ClearNavigationHistory);
            }
        }

        [JsonIgnore]
        public override Control EditControl
        {
            get
            {
                // A new editor is created on every read, bound to the same settings object.
                return new ScreenTargetEditor() { DataContext = this.Settings };
            }
        }
        
        
        public override string GetBehaviorName()
        {
            return "Navigate to a specific screen";
        }

        public override IEnumerable<string> GetControlledProperties()
        {
            if (Settings.DisableButtonIfCurrentScreen) { 
                yield return "IsEnabled";
            }
        }

        public override void Update(GameData data)
        {
            if (TargetItem is GDashItemBindingBase && Settings.DisableButtonIfCurrentScreen) {
                // Example: a target id equal to the selected screen's id sets IsEnabled false; any
                // other id sets it true again.
                TargetItem.SetIsEnabled((TargetItem as GDashItemBindingBase).Owner.SelectedScreen.ScreenId != Settings.ScreenId);
            }
        }
    }
}
