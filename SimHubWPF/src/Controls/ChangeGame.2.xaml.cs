/*
 * Displays a game's icon and a one-line status label. SetStatus forces a layout pass and a
 * render-priority dispatcher turn so the new text is drawn even while the caller keeps the UI
 * thread busy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour ChangeGame.xaml
    /// </summary>
    public partial class ChangeGame : UserControl
    {
        public ChangeGame()
        {
            InitializeComponent();
            Status.Content = String.Empty;
        }

        public void SetGame(SupportedGameManager managert)
        {
            logo.Source = SupportedGameManagerExtensions.GameIcon(managert);
        }

        public void SetStatus(string s, bool addDots = true)
        {
            // For example, " Loading " becomes "Loading...", or "Loading" when addDots is false; a
            // null s throws.
            Status.Content = s.Trim() + (addDots ? "..." : String.Empty);
            this.UpdateLayout();
            // Invoking an empty action at Render priority first processes pending rendering.
            this.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }
    }
}
