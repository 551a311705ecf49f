// Written for the serial dash templates: the rest of JsEngine that its callers use (the
// scripts of the JavaScript extensions parsed once and run on each new engine, and the engines the
// scoped provider creates); JsEngine lacked them.
using Acornima.Ast;
using Jint;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public partial class JsEngine
    {
        public static JsEngine CreateInstance()
        {
            return new JsEngine();
        }

        /// <summary>
        /// Parses a script once, so that it can be run on several engines; fileName names it in
        /// the errors.
        /// </summary>
        public Prepared<Script> PrepareScript(string javascript, string fileName)
        {
            return Engine.PrepareScript(javascript, fileName);
        }

        public void Execute(Prepared<Script> script)
        {
            engine.Execute(script);
        }
    }
}
