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
    /// Logique d'interaction pour DefaultColorsEditorCubeControlsAC190.xaml
    /// </summary>
    public partial class DefaultColorsEditorCubeControlsAC190 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorCubeControlsAC190()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The n-th DefaultButtonColor child gets model[n] and defaultcolors[n], so the third
        /// button gets index 2. Other child types are skipped and do not advance the index, and
        /// subclasses such as DefaultButtonColorSquare are matched. Both inputs need at least as
        /// many entries as there are buttons, or indexing throws.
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
