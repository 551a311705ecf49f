/*
 * An editor that receives a list of default LED models and an array of default colors.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public interface IDefaultColorsEditor
    {
        void SetContext(List<DefaultLedModel> model, Color[] defaultcolors);
    }
}
