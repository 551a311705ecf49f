/*
 * Shows a game's icon and a status label; SetStatus forces the new text onto the screen straight
 * away.
 */
using SimHub.Plugins;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHubWPF.Controls
{
    public partial class ChangeGame : UserControl
    {
        public ChangeGame()
        {
            InitializeComponent();
            Status.Content = string.Empty;
        }

        public void SetGame(SupportedGameManager managert)
        {
            logo.Source = SupportedGameManagerExtensions.GameIcon(managert);
        }

        public void SetStatus(string s, bool addDots = true)
        {
            Status.Content = s.Trim() + (addDots ? "..." : string.Empty);
            UpdateLayout();
            // Running an empty action at Render priority lets pending rendering finish first, so
            // the text shows even if the caller then keeps the UI thread busy.
            Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Render);
        }
    }
}
