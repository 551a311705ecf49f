/*
 * Process-wide registry of live CommLogContext objects. It holds weak references, so registering a
 * context doesn't keep it alive. Dead references are pruned on each Register and Unregister, and
 * ActiveContexts returns a snapshot of the contexts still alive. Created, Closed and Changed are
 * raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Ports
{
    public static class CommLogContextRegistry
    {
        private static readonly object _lock = new object();
        private static readonly List<WeakReference<CommLogContext>> _contexts =
            new List<WeakReference<CommLogContext>>();

        public static event Action<CommLogContext>? Created;
        public static event Action<CommLogContext>? Closed;
        public static event Action<CommLogContext>? Changed;

        public static IReadOnlyList<CommLogContext> ActiveContexts
        {
            get
            {
                lock (_lock)
                {
                    return _contexts
                        .Select(wr => { wr.TryGetTarget(out var ctx); return ctx; })
                        .Where(ctx => ctx != null)
                        .Cast<CommLogContext>()
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Registering the same context twice adds two entries, and ActiveContexts then lists it
        /// twice.
        /// </summary>
        public static void Register(CommLogContext ctx)
        {
            lock (_lock)
            {
                _contexts.Add(new WeakReference<CommLogContext>(ctx));
                Cleanup();
            }
            Created?.Invoke(ctx);
        }

        /// <summary>
        /// Removes every entry for the context and raises Closed even if the context wasn't
        /// registered.
        /// </summary>
        public static void Unregister(CommLogContext ctx)
        {
            lock (_lock)
            {
                _contexts.RemoveAll(wr => wr.TryGetTarget(out var target) && ReferenceEquals(target, ctx));
                Cleanup();
            }
            Closed?.Invoke(ctx);
        }

        /// <summary>
        /// Only raises Changed; the list is untouched.
        /// </summary>
        public static void NotifyChanged(CommLogContext ctx)
        {
            Changed?.Invoke(ctx);
        }

        private static void Cleanup()
        {
            _contexts.RemoveAll(wr => !wr.TryGetTarget(out _));
        }
    }
}
