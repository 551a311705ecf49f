/*
 * Hands the LED models and default colors to the buttons laid out on the canvas, matching button n
 * to model[n] and defaultcolors[n] and giving every button references to the whole list and array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorRenvenexRacingMcLarenArturaSport.xaml
    /// </summary>
    public partial class DefaultColorsEditorRenvenexRacingMcLarenArturaSport : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorRenvenexRacingMcLarenArturaSport()
        {           
            InitializeComponent();
        }

        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();

            // Both inputs need at least one entry per button; entries beyond the button count are
            // never read.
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
