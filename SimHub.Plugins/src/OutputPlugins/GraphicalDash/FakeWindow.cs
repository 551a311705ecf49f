/*
 * Supplies a MetroWindow whose UI automation peer reports no children. FakePeerWindow creates a
 * FakeWindowsPeer for itself, and that peer's GetChildrenCore returns null. Automation clients
 * therefore stop at the window instead of walking its content.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows.Automation.Peers;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class FakeWindowsPeer: WindowAutomationPeer
    {
        public FakeWindowsPeer(System.Windows.Window window)
            :base(window)
        {
           
        }

        protected override System.Collections.Generic.List<System.Windows.Automation.Peers.AutomationPeer> GetChildrenCore()
        {
            return null;
        }
    }

    public class FakePeerWindow : MetroWindow
    {
        /// <summary>
        /// Lets MahApps store and restore this window's position.
        /// </summary>
        public FakePeerWindow() { SaveWindowPosition = true; }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }

     
    }
}
