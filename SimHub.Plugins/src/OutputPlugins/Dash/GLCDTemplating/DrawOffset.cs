// Written for the serial dash templates: the running X/Y shift that GLCDTemplateParser adds to
// every item it draws (offset items and includes move it, reset-offset items zero it); no file declared it.
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class DrawOffset
    {
        public int XOffset { get; set; }

        public int YOffset { get; set; }

        public int X(int x)
        {
            return x + XOffset;
        }

        public int Y(int y)
        {
            return y + YOffset;
        }
    }
}
