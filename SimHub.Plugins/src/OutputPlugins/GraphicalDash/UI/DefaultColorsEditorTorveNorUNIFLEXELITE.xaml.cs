/*
 * Connects the canvas's DefaultButtonColor controls to LED models and default colors by position:
 * button n receives model[n] and defaultcolors[n], and each button also keeps the full list and
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorTorveNorUNIFLEXELITE.xaml
    /// </summary>
    public partial class DefaultColorsEditorTorveNorUNIFLEXELITE : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorTorveNorUNIFLEXELITE()
        {
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();

            // i counts only buttons; model and defaultcolors must hold at least that many entries,
            // or indexing throws an out-of-range exception.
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
