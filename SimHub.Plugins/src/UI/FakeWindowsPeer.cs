/*
 * Window automation peer that reports no child peers, so UI Automation sees the window itself but
 * none of its contents.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace SimHub.Plugins.UI
{
    public class FakeWindowsPeer : WindowAutomationPeer
    {
        public FakeWindowsPeer(Window window) : base(window)
        {
        }

        protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
        {
            return null;
        }
    }
}
