
/*
 * Reuses the circular gauge control and adds its own XAML layout, which is loaded at construction.
 */
namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public partial class CircularGaugeCustom : CircularGauge.CircularGaugeControl
    {
        public CircularGaugeCustom()
        {
            this.InitializeComponent();
        }
    }
}
