/*
 * Window whose code-behind only loads its XAML-defined layout through InitializeComponent, adding
 * no behavior beyond what SHMetroWindow already provides.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Logica di interazione per EffectsDashboard.xaml
    /// </summary>
    public partial class EffectsDashboard : SHMetroWindow
    {
        public EffectsDashboard()
        {
            InitializeComponent();
        }
    }
}
