/*
 * Code-behind for a wheel-specific color editor that gives each button color control on its canvas
 * the LED model and default color at the same index, plus both full lists. Pairing follows the
 * canvas child order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logica di interazione per DefaultColorsEditorSimagicZeusGTSteeringWheel.xaml
    /// </summary>
    public partial class DefaultColorsEditorSimagicZeusGTSteeringWheel : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorSimagicZeusGTSteeringWheel()
        {
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            IEnumerable<DefaultButtonColor> buttoncolors = this.mainCanvas.Children.OfType<DefaultButtonColor>();
            // Index i counts button controls only; both lists need at least that many entries or
            // indexing throws.
            int i = 0;
            foreach (var c in buttoncolors)
            {
                c.DefaultLedModel = model[i];
                c.LedModels = model;
                c.DefaultColors = defaultcolors;
                c.DefaultColor = defaultcolors[i];
                i++;
            }
        }
    }
}
