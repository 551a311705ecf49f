/*
 * Gives each color button on the editor canvas the LED model and default color at its own index,
 * plus the whole model list and color array shared by all buttons.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorSimCoreSTD98.xaml
    /// </summary>
    public partial class DefaultColorsEditorSimCoreSTD98 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorSimCoreSTD98()
        {
            // Creates mainCanvas and its buttons from the XAML; SetContext reads them afterwards.
            InitializeComponent();

        }

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            var buttonpositions = mainCanvas.Children.OfType<DefaultButtonColor>();
            var i = 0;
            // Button order is the canvas child order, so reordering buttons in the XAML changes
            // which model and color each one receives.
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
