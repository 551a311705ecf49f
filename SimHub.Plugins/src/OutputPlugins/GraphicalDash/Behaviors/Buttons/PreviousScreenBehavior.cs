/*
 * Button behavior that, when clicked, has the bound item's owner select the previous screen,
 * without needing any settings.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class PreviousScreenBehavior : ScreenBehaviorBase<NoSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null)
            {
                // Nothing is done when the binding has no owner.
                bib.Owner?.SelectPreviousScreen();
            }
        }

        public override string GetBehaviorName()
        {
            return "Previous active game mode screen (and cancel navigation)";
        }
    }
}
