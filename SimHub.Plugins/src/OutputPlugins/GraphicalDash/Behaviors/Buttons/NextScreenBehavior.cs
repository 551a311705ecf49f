/*
 * Button behavior that, when clicked, has the bound item's owner select the next screen, without
 * needing any settings.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class NextScreenBehavior : ScreenBehaviorBase<NoSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null) {
                // A null owner turns the click into a no-op.
                bib.Owner?.SelectNextScreen();
            }
        }

        public override string GetBehaviorName()
        {
            return "Next active game mode screen (and cancel navigation)";
        }
    }
}
