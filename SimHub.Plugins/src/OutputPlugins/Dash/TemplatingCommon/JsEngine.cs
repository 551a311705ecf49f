using System;
using Jint;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    /// <summary>
    /// One JavaScript engine running the formulas' scripts.
    /// </summary>
    public partial class JsEngine : IDisposable
    {
        private readonly Engine engine = new Engine();

        public bool IsDisposed { get; private set; }

        public void Execute(string javascript)
        {
            engine.Execute(javascript);
        }

        public void Dispose()
        {
            // Flagged before the engine is disposed, so IsDisposed already reads true while
            // disposal runs.
            IsDisposed = true;
            engine.Dispose();
        }
    }
}
