/*
 * Button behavior that, when clicked through the base class, asks the bound item's owner to step
 * back to its previous screen.
 */
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class BackToPreviousScreenBehavior : ScreenBehaviorBase<ScreenTargetSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null) {
                // Owner may be null; then the click does nothing.
                bib.Owner?.BackToPreviousScreen();
            } 
        }

        public override string GetBehaviorName()
        {
            return "Back to previous navigation screen (or go back to last active game mode screen)";
        }
    }
}
