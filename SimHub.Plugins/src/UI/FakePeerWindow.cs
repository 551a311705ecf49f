/*
 * A MahApps Metro window that remembers its position and gives UI Automation no peer.
 */
using MahApps.Metro.Controls;
using System.Windows.Automation.Peers;

namespace SimHub.Plugins.UI
{
   public class FakePeerWindow : MetroWindow
   {
      public FakePeerWindow()
      {
         SaveWindowPosition = true;
      }

      /// <summary>
      /// Returning null means no automation peer is created for this window.
      /// </summary>
      protected override AutomationPeer OnCreateAutomationPeer()
      {
         return null;
      }
   }   
}
