/*
 * Wraps a parameterless delegate as a role value provider whose target type is the delegate's
 * result type T.
 */
namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    using System;

    using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

    public class FuncRoleValueProvider<T> : IRoleValueProvider
    {
        public FuncRoleValueProvider(string targetPropertyName, Func<T> valueProvider)
        {
            this.TargetPropertyName = targetPropertyName;
            this.ValueProvider = valueProvider;
        }

        public string TargetPropertyName { get; }

        public Type TargetType => typeof(T);

        private Func<T> ValueProvider { get; }

        public object GetNewValue(IFormulaEngine engine)
        {
            // The engine argument is unused; the delegate runs again on every call, so nothing is
            // cached.
            return this.ValueProvider.Invoke();
        }
    }
}
