/*
 * Names two interpreters; NCalc is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public enum Interpreter
    {
        NCalc,
        Javascript,
    }
}
