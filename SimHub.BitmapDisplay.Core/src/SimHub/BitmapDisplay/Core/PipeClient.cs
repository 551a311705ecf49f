using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NamedPipeWrapper;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// The service's end of a proxy: it creates the TService, runs the calls that the PipeServerBase
    /// sends, one at a time, and sends the service's events back.
    /// </summary>
    public class PipeClient<TService> : IPipeClient
    {
        private NamedPipeClient<PipeMessage> client;
        private readonly object callLock = new object();

        private TService ServiceInstance;

        public void Init(string pipename)
        {
            // TService needs a public parameterless constructor. Events raised before the client
            // starts are dropped, because SendEvent skips a null client.
            ServiceInstance = Activator.CreateInstance<TService>();
            foreach (var e in typeof(TService).GetEvents(BindingFlags.Public | BindingFlags.Instance))
                e.AddEventHandler(ServiceInstance, CreateForwarder(e));

            client = new NamedPipeClient<PipeMessage>(pipename);
            client.ServerMessage += (c, message) => OnMessage(message);
            client.Start();
        }

        public virtual void Dispose()
        {
            client?.Stop();
            client = null;
            (ServiceInstance as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Only calls are handled. The reply keeps CallId so the server can pair it with its call.
        /// </summary>
        private void OnMessage(PipeMessage message)
        {
            if (message.Kind != PipeMessageKind.Call)
                return;
            var reply = new PipeMessage { Kind = PipeMessageKind.Reply, CallId = message.CallId, Name = message.Name };
            try
            {
                var arguments = message.Arguments ?? new object[0];
                var method = FindMethod(message.Name, arguments);
                if (method == null)
                    throw new MissingMethodException(typeof(TService).Name, message.Name);
                // Runs calls on the service one at a time, even when messages arrive together.
                lock (callLock)
                    reply.Result = method.Invoke(ServiceInstance, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Only the text of the service's own exception crosses the pipe.
                reply.Error = e.InnerException?.ToString() ?? e.ToString();
            }
            catch (Exception e)
            {
                reply.Error = e.ToString();
            }
            // After Dispose the reply is dropped.
            client?.PushMessage(reply);
        }

        /// <summary>
        /// The public method of that name whose parameters take the arguments, searched on the
        /// class and on the interfaces it implements.
        /// </summary>
        private static MethodInfo FindMethod(string name, object[] arguments)
        {
            var type = typeof(TService);
            // Returns the first fit, so class methods win over interface methods. Among overloads
            // the choice depends on the unspecified order of GetMethods.
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == name && Fits(m.GetParameters(), arguments));
        }

        private static bool Fits(ParameterInfo[] parameters, object[] arguments)
        {
            if (parameters.Length != arguments.Length)
                return false;
            for (var i = 0; i < parameters.Length; i++)
            {
                var t = parameters[i].ParameterType;
                // Null fits reference and Nullable parameters but not plain value types. Otherwise
                // the runtime type must be assignable, so a boxed int fits an int parameter.
                if (arguments[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(arguments[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compiles a handler with the event's own signature that boxes each argument into an
        /// object array. For TouchChange(p) it calls SendEvent("TouchChange", new object[] { p }).
        /// </summary>
        private Delegate CreateForwarder(EventInfo e)
        {
            var invoke = e.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var arguments = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
            var body = Expression.Call(Expression.Constant(this), typeof(PipeClient<TService>).GetMethod(nameof(SendEvent), BindingFlags.NonPublic | BindingFlags.Instance), Expression.Constant(e.Name), arguments);
            return Expression.Lambda(e.EventHandlerType, body, parameters).Compile();
        }

        private void SendEvent(string name, object[] arguments)
        {
            // The sender of an EventHandler is the service itself, which stays on this side.
            for (var i = 0; i < arguments.Length; i++)
            {
                if (ReferenceEquals(arguments[i], ServiceInstance))
                    arguments[i] = null;
            }
            client?.PushMessage(new PipeMessage { Kind = PipeMessageKind.Event, Name = name, Arguments = arguments });
        }
    }
}
