// Run-time stand-in for WindowsBase's WeakEventManager<TEventSource, TEventArgs>, which Mono's WindowsBase lacks:
// hooks a handler to the named event of a source (a static event when the source is null) while holding the
// handler's target weakly, so the source does not keep the listener alive; once the target is collected, the
// hook leaves the event at its next raise.
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows
{
    public class WeakEventManager<TEventSource, TEventArgs> where TEventArgs : EventArgs
    {
        private static readonly List<Hook> hooks = new List<Hook>();

        public static void AddHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            if (eventName == null) throw new ArgumentNullException(nameof(eventName));
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            // Non-public events are found here too; the WindowsBase manager looks up public events
            // only and throws ArgumentException for any other name.
            EventInfo info = typeof(TEventSource).GetEvent(eventName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                ?? throw new ArgumentException("No event " + eventName + " on " + typeof(TEventSource), nameof(eventName));
            foreach (EventHandler<TEventArgs> single in handler.GetInvocationList())
            {
                var hook = new Hook(source, info, single);
                lock (hooks) hooks.Add(hook);
                info.AddEventHandler(source, hook.Relay);
            }
        }

        public static void RemoveHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            foreach (EventHandler<TEventArgs> single in handler.GetInvocationList())
            {
                Hook found;
                lock (hooks) found = hooks.Find(h => h.Matches(source, eventName, single));
                found?.Detach();
            }
        }

        private sealed class Hook
        {
            private readonly object source;
            private readonly EventInfo info;
            private readonly WeakReference target;
            private readonly MethodInfo method;

            public Hook(object source, EventInfo info, EventHandler<TEventArgs> handler)
            {
                this.source = source;
                this.info = info;
                target = handler.Target == null ? null : new WeakReference(handler.Target);
                method = handler.Method;
                Relay = Delegate.CreateDelegate(info.EventHandlerType, this, typeof(Hook).GetMethod(nameof(OnEvent)));
            }

            public Delegate Relay { get; }

            public bool Matches(object otherSource, string eventName, EventHandler<TEventArgs> handler)
            {
                return ReferenceEquals(source, otherSource) && info.Name == eventName && method == handler.Method
                    && ReferenceEquals(target?.Target, handler.Target);
            }

            public void Detach()
            {
                info.RemoveEventHandler(source, Relay);
                lock (hooks) hooks.Remove(this);
            }

            public void OnEvent(object sender, TEventArgs e)
            {
                object listener = target?.Target;
                if (target != null && listener == null)
                {
                    Detach();
                    return;
                }
                var handler = listener == null
                    ? (EventHandler<TEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TEventArgs>), method)
                    : (EventHandler<TEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TEventArgs>), listener, method);
                handler(sender, e);
            }
        }
    }
}
