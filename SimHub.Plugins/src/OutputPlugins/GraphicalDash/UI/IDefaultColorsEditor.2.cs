/*
 * Editor contract taking a DefaultLedModel list and a Color array of defaults as its context.
 */
using SerialDash;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public interface IDefaultColorsEditor
    {
        void SetContext(List<DefaultLedModel> model, Color[] defaultcolors);
    }
}
