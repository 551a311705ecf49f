/*
 * Binds each DefaultButtonColor on mainCanvas to the LED model and default color at the same
 * position. Each button also keeps the whole model list and color array.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorFennovikEngineeringLMPPROV2.xaml
    /// </summary>
    public partial class DefaultColorsEditorFennovikEngineeringLMPPROV2 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorFennovikEngineeringLMPPROV2()
        {
            InitializeComponent();
        }

        public void SetContext(System.Collections.Generic.List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            // The order of the canvas children sets which model each button edits. Missing entries
            // in model or defaultcolors throw an out-of-range exception.
            var buttons = mainCanvas.Children.OfType<DefaultButtonColor>();
            int i = 0;
            foreach (var item in buttons)
            {
                item.DefaultLedModel = model[i];
                item.LedModels = model;
                item.DefaultColors = defaultcolors;
                item.DefaultColor = defaultcolors[i];
                i++;
            }
        }
    }
}
