/*
 * Pairs the canvas's DefaultButtonColor children, in their child order, with model and color
 * entries of the same index: the first button gets model[0] and defaultcolors[0], the second gets
 * index 1, and so on.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorMelnoVioOmegaPRO.xaml
    /// </summary>
    public partial class DefaultColorsEditorMelnoVioOmegaPRO : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorMelnoVioOmegaPRO()
        {
            // Builds mainCanvas and the buttons on it, which SetContext later enumerates.
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();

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
