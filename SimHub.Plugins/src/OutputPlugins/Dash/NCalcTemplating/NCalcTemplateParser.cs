using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating
{
    /// <summary>
    /// The formula engine of the seven-segment screens, reading the given manager's properties.
    /// </summary>
    public class NCalcTemplateParser : NCalcEngineBase
    {
        public NCalcTemplateParser(PluginManager manager)
        {
            PluginManager = manager;
        }
    }
}
