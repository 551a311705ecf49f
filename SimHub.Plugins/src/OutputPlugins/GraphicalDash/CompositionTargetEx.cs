/*
 * Wraps WPF's CompositionTarget.Rendering so that subscribers are called at most once per
 * rendering time. The underlying event is hooked when the first handler is added and unhooked when
 * the last one is removed. A shared static timestamp drops repeat callbacks that carry the same
 * RenderingTime.
 */
using System;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public static class CompositionTargetEx
    {
        /// <summary>
        /// Shared by all subscribers; it changes only when a new frame time arrives.
        /// </summary>
        static TimeSpan _last = TimeSpan.Zero;

        private static event EventHandler<RenderingEventArgs> _FrameUpdating;

        public static event EventHandler<RenderingEventArgs> Rendering
        {
            add
            {
                if (_FrameUpdating == null)
                {
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
                _FrameUpdating += value;
            }
            remove
            {
                _FrameUpdating -= value;

                // Null here means the last handler was removed, so the static hook is released.
                if (_FrameUpdating == null)
                {
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                }
            }
        }

        private static void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // WPF passes RenderingEventArgs for this event, which carries the frame time.
            RenderingEventArgs args = (RenderingEventArgs)e;
            if (args.RenderingTime == _last)
            {
                return;
            }

            _last = args.RenderingTime;

            _FrameUpdating?.Invoke(sender, args);
        }
    }
}
