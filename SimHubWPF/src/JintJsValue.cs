/*
 * Adapts a Jint script value to the dash templating JsValue type, so template code can run it
 * later through the engine that created it.
 */
using Jint;
using SimHub.Plugins;

namespace SimHubWPF
{
    public class JintJsValue : SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.JsValue
    {
        private readonly Engine engine;
        private Jint.Native.JsValue jsValue;
        public JintJsValue(Engine engine, Jint.Native.JsValue value)
        {
            this.engine = engine;
            this.jsValue = value;
        }
        public override object InvokeToObject(PluginManager manager)
        {
            // Invokes the stored value as a function with no arguments and converts the result to
            // a plain CLR object.
            return engine.Invoke(jsValue).ToObject();
        }
    }
}
