/*
 * Creates one JsEngine per provider on the first request and gives that same engine to every later
 * caller. The published slot is read without a lock. The provider's lock is taken only while
 * nothing is published, and OnCreate runs under the new engine's lock before the engine is
 * published.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System;

internal class ScopedJSEngineProvider
{
    private EngineInstance engineInstance;

    public JsEngine GetEngine(Action<JsEngine> OnCreate)
    {
        var engine = engineInstance;
        if (engine == null)
        {
            lock (this)
            {
                // Another caller may have created the engine while this one waited for the lock.
                if (engineInstance != null)
                {
                    return engineInstance.current;
                }
                var slot = new EngineInstance();
                var engineToCreate = JsEngine.CreateInstance();
                lock (engineToCreate)
                {
                    OnCreate?.Invoke(engineToCreate);
                }
                slot.current = engineToCreate;
                engineInstance = slot; //This should only be set after the slot.current assignment to ensure others never use an uninitialized engine
                return engineInstance.current;
            }
        } 
        return engine.current;
    }

    private class EngineInstance
    {
        public JsEngine current = null;
    }

    /// <summary>
    /// Disposes the engine under the same lock used around OnCreate, and does nothing if no engine
    /// was ever created.
    /// </summary>
    internal void Dispose()
    {
        var engine = engineInstance?.current;
        if (engine != null)
        {
            lock (engine)
            {
                engine.Dispose();
            }
        }
    }
}
