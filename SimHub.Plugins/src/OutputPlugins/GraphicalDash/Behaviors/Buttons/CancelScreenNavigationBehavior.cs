/*
 * Button behavior whose click asks the bound item's owner to cancel screen navigation; the base
 * class routes clicks here only for dash item bindings.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    internal class CancelScreenNavigationBehavior : ScreenBehaviorBase<ScreenTargetSettings>
    {
        public override void DoAction(GDashItemBindingBase bib)
        {
            if (bib != null)
            {
                // A missing owner makes the click a no-op.
                bib.Owner?.CancelNavigation();
            }
        }

        public override string GetBehaviorName()
        {
            return "Cancel any screen navigation (and go back to last active game mode screen)";
        }
    }
}
