/*
 * Binds each color button placed on the editor's canvas to its own LED model entry and default
 * color by position, and hands every button the full model list and color array.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for DefaultColorsEditorGSIX29.xaml
    /// </summary>
    public partial class DefaultColorsEditorGSIX29 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorGSIX29()
        {
            InitializeComponent();
        }       

        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            // OfType skips canvas children that are not DefaultButtonColor, so only buttons
            // advance the index.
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
