/*
 * Wraps one Jint Engine behind the JsEngine API. The constructor registers a global log function.
 * Execute, InjectFunction and ExecuteMainFunction lock on the engine object, while GetValue and
 * SetValue do not. BuildMainFunction only produces source text. ExecuteMainFunction runs that
 * text, which evaluates to the inner main function. Dispose releases the engine and clears the
 * field.
 */
using System;
using System.Runtime;
using System.Text;
using Jint;
using Jint.Runtime.Interop;
using SimHub;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHubWPF;

public class JintEngine : JsEngine, IDisposable
{
    private Engine Engine = new Engine();

    public JintEngine()
    {
        // Scripts call log(x) to write x's string form to the info log with a prefix. A null
        // argument leaves only the prefix.
        Engine.SetValue("log", new Action<object>(o => Logging.Current.Info("JS Logging : " + (o?.ToString()))));
    }


    public override void Dispose()
    {
        base.Dispose();
        Engine?.Dispose();
        // Clearing the field makes the string overload of Execute do nothing after disposal.
        Engine = null;
    }

    public override void Execute(string v)
    {
        if (Engine != null)
        {
            // Locking on the Engine object itself serialises script runs that use this shared
            // instance.
            lock (Engine)
            {
                Engine?.Execute(v);
            }
        }
    }

    public override Jint.Prepared<Acornima.Ast.Script> PrepareScript(string v, string source)
    {
        // Parsing goes through the static PrepareScript, so this takes no lock and does not touch
        // this instance's engine.
        return Jint.Engine.PrepareScript(v, source);
    }

    public override void Execute(Jint.Prepared<Acornima.Ast.Script> parsedScript)
    {
        lock (Engine)
        {
            Engine.Execute(parsedScript);
        }
    }

    public override void InjectFunction(string name, PreparedScript parsedScript)
    {
        lock (Engine)
        {
            // The prepared script is evaluated and its result is stored as a global under name, so
            // the script must evaluate to the value to inject.
            Engine.SetValue(name, Engine.Evaluate(parsedScript.Prepared));
        }
    }

    public override string BuildMainFunction(string v, string prefunction, bool useLegacyIsolation)
    {
        if (!useLegacyIsolation)
        {
            var builder = new StringBuilder();
            // Each run of the generated text creates a fresh scopedRoot array, so every main
            // function gets its own private root.
            builder.AppendLine("(function (){var scopedRoot=[];");

            if (!string.IsNullOrWhiteSpace(prefunction))
                builder.AppendLine(prefunction);

            // With v = "return 1;", the inner function swaps globalThis.root to scopedRoot and
            // returns 1. The finally block then restores the saved root, even if v throws.
            builder.AppendLine("return function(){ var savedRoot = globalThis.root; " +
                               " globalThis.root = scopedRoot;" +
                               "try {");
            builder.AppendLine(v);
            builder.AppendLine("}finally{\r\n" +
                               "globalThis.root = savedRoot;\r\n" +
                               "}};");
            builder.AppendLine("})();");
            return builder.ToString();
        }
        else
        {
            // The legacy form has the same wrapper without the root swap, so main functions share
            // the global root.
            var builder = new StringBuilder();
            builder.AppendLine("(function (){");

            if (!string.IsNullOrWhiteSpace(prefunction))
                builder.AppendLine(prefunction);

            builder.AppendLine("return function(){");
            builder.AppendLine(v);
            builder.AppendLine("};");
            builder.AppendLine("})();");
            return builder.ToString();
        }
    }

    public override void ExecuteMainFunction(string content)
    {
        lock (Engine)
        {
            // The text is run under the source name "expressionBody". The Engine that Execute
            // returns is not used here.
            Engine.Execute(content, "expressionBody");
        }
    }

    public override JsValue GetValue(string v)
    {
        return new JintJsValue(Engine, Engine.GetValue(v));
    }

    public override void SetValue(string v, object obj)
    {
        Engine.SetValue(v, obj);
    }

    public override Engine GetEngine()
    {
        return Engine;
    }
}
