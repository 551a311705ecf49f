/*
 * Base window that keeps UI automation away from dashboards: it hands out its own automation peer
 * and removes automation clients each time it gains focus and again when it starts closing.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Scaling;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class NoAutomationWindow : Window
    {
        // We don't want SN Student Identifier to see DashBoards ever
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }

        /// <summary>
        /// The base handler runs first, so normal focus handling completes before the clients are
        /// removed.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            AutomationHelper.RemoveAutomationClients(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            AutomationHelper.RemoveAutomationClients(this);
            base.OnClosing(e);
        }
    }
}
