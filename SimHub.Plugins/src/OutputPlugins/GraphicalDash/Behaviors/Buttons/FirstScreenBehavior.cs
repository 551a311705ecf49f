/*
 * Button behavior that has the bound item's owner select its first active screen when clicked; it
 * needs no settings, so it uses NoSettings.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class FirstScreenBehavior : ScreenBehaviorBase<NoSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null)
            {
                // Nothing happens when the binding has no owner.
                bib.Owner?.SelectFirstActiveScreen();
            }
        }

        public override string GetBehaviorName()
        {
            return "First active game mode screen (and cancel navigation)";
        }
    }
}
