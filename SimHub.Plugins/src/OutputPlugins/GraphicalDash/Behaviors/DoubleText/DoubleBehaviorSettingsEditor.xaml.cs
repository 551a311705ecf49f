/*
 * Code-behind for the numeric text settings editor; it only loads its XAML layout, and
 * DoubleBehavior sets its DataContext.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText {
    /// <summary>
    /// Logique d'interaction pour DoubleBehaviorSettingsEditor.xaml
    /// </summary>
    public partial class DoubleBehaviorSettingsEditor : UserControl {
        public DoubleBehaviorSettingsEditor() {
            InitializeComponent();
        }
    }
}
