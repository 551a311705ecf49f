// Written for SimHub.Plugins: a default colours editor's LED model that reads and writes one entry of a colour
// list directly (RenvenexRacingWheelDevice edits its profile colours in place with it); no file declared it.
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public class DirectDefaultLedModel : DefaultLedModel
    {
        private readonly IList<System.Drawing.Color> colors;

        public DirectDefaultLedModel(int index, IList<System.Drawing.Color> colors)
        {
            this.colors = colors;
            Index = index;
        }

        public override System.Windows.Media.Color Color
        {
            get => colors[Index].ToMediaColor();
            set => colors[Index] = value.ToDrawingColor();
        }
    }
}
