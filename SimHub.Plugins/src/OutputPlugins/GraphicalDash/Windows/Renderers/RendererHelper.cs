/*
 * Maps a RenderMode to its renderer class. It hands back the caller's existing renderer when that
 * renderer is already of the class, and otherwise a new instance.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    public static class RendererHelper
    {
        public static Type GetRendererType(RenderMode renderMode)
        {
            Type type = null;
            switch (renderMode)
            {
                case RenderMode.WPF:
                    type = typeof(WPFRenderer);
                    break;
                case RenderMode.HTMLWebView2:
                    type = typeof(WebViewRenderer);
                    break;
            }
            return type;
        }

        public static IDashRenderer GetRenderer(RenderMode renderMode, IDashRenderer existing)
        {
            var type = GetRendererType(renderMode);
            // Reusing the renderer keeps it from being rebuilt when only the model changes. Any
            // mode other than WPF and HTMLWebView2 maps to a null type.
            if(existing?.GetType() == type)
            {
                return existing;
            }
            
            return Activator.CreateInstance(type) as IDashRenderer;
        }
    }
}
