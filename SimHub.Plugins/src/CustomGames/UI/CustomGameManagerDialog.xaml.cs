/*
 * Dialog for the custom games list; it shows an OK button and gets its title from WelraLix.SLoc.
 */
using SimHub.Plugins.UI;

namespace SimHub.Plugins.CustomGames.UI;

/// <summary>
/// Logique d'interaction pour CustomGameManagerDialog.xaml
/// </summary>
public partial class CustomGameManagerDialog
{
    public CustomGameManagerDialog()
    {
        InitializeComponent();
        ShowOk = true;
        Title = WelraLix.SLoc.GetValue("CustomGames", "Custom games");
    }
}
