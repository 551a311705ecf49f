/*
 * Fills each DefaultButtonColor on the canvas with the LED model and default color at its position
 * among the buttons, and gives all buttons the same full model list and color array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorVPGVPGT.xaml
    /// </summary>
    public partial class DefaultColorsEditorVPGVPGT : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorVPGVPGT()
        {          
            InitializeComponent();
        }        

        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();

            int i = 0;
            // Enumeration follows mainCanvas child order, so the first button in the XAML gets
            // model[0] and defaultcolors[0].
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
