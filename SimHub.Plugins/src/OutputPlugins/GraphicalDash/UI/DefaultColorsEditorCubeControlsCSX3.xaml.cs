/*
 * Lays out DefaultColorButton-style controls on a canvas and ties each one to an LED color model.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DefaultColorsEditorCubeControlsCSX3 : UserControl, IDefaultColorsEditor
    {
        public DefaultColorsEditorCubeControlsCSX3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Buttons are paired with models by their order among the canvas children: the i-th button
        /// gets model[i] and defaultcolors[i], plus the whole list and array. The canvas must hold
        /// no more buttons than there are models and defaults.
        /// </summary>
        public void SetContext(List<DefaultLedModel> model, Color[] defaultcolors)
        {
            var buttons = mainCanvas.Children.OfType<DefaultButtonColor>();
            var i = 0;
            foreach(var c in buttons)
            {
                c.DefaultLedModel = model[i];
                c.LedModels = model;
                c.DefaultColors = defaultcolors;
                c.DefaultColor = defaultcolors[i];
                i++;
            }
        }
    }
}
