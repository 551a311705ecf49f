/*
 * Wires each DefaultButtonColor on the canvas to one LED model and one default color, chosen by
 * its position among the buttons, and gives every button the complete model list and color array.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorRenvenexRacingMcLarenArturaUltimate.xaml
    /// </summary>
    public partial class DefaultColorsEditorRenvenexRacingMcLarenArturaUltimate : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorRenvenexRacingMcLarenArturaUltimate()
        {
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();
            // With three buttons, i runs 0, 1, 2; a model list of two entries would throw when the
            // third button reads model[2].
            var i = 0;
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
