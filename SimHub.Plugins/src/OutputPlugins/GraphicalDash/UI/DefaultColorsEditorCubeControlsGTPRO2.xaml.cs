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
    /// Logique d'interaction pour DefaultColorsEditorCubeControlsGTPRO2.xaml
    /// </summary>
    public partial class DefaultColorsEditorCubeControlsGTPRO2 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorCubeControlsGTPRO2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Buttons are matched by position: the n-th DefaultButtonColor child gets model[n] and
        /// defaultcolors[n]. Each button also receives the whole list and array. Shorter inputs
        /// than the number of buttons throw an out-of-range exception partway through, leaving
        /// earlier buttons already set.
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
