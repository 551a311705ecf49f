/*
 * Binds each DefaultButtonColor placed on mainCanvas in the markup to one LED model and its
 * default color, using the order in which the buttons appear on the canvas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DefaultColorsEditorSOELPECXR5Display.xaml
    /// </summary>
    public partial class DefaultColorsEditorSOELPECXR5Display : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorSOELPECXR5Display()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Index i advances only for DefaultButtonColor children, so the fifth such button uses
        /// model[4] and defaultcolors[4]. Both inputs must hold at least as many entries as there
        /// are buttons, or indexing throws.
        /// </summary>
        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            var controls = mainCanvas.Children.OfType<DefaultButtonColor>();

            int i = 0;
            foreach (var control in controls)
            {
                control.DefaultLedModel = model[i];
                control.LedModels = model;
                control.DefaultColors = defaultcolors;
                control.DefaultColor = defaultcolors[i];
                i++;
            }
        }
    }
}
