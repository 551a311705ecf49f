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
    /// Logique d'interaction pour DefaultColorsEditorCubeControlsGTX2.xaml
    /// </summary>
    public partial class DefaultColorsEditorCubeControlsGTX2 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorCubeControlsGTX2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The mapping follows the canvas's child order, so rearranging buttons in the markup
        /// changes which LED each one edits. Every button also gets the full model list and color
        /// array, and both need at least one entry per button.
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
