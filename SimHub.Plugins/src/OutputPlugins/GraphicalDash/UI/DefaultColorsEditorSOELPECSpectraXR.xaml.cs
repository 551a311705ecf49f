/*
 * Assigns the canvas's color buttons their LED model and default color by index, in the order the
 * buttons appear among mainCanvas children, and shares the full list and array with each button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorSOELPECSpectraXR.xaml
    /// </summary>
    public partial class DefaultColorsEditorSOELPECSpectraXR : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorSOELPECSpectraXR()
        {
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            // Non-button children are filtered out here, so they take no index and do not shift
            // the pairing.
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();

            int i = 0;
            foreach (var button in buttonpositions)
            {
                button.DefaultLedModel = model[i];
                button.LedModels = model;
                button.DefaultColors = defaultcolors;
                button.DefaultColor = defaultcolors[i];
                i++;
            }

        }
    }
}
