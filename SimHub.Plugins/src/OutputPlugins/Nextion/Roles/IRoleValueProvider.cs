/*
 * Supplies a new value for a named target property of a given type, computed with a formula
 * engine.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public interface IRoleValueProvider
    {
        string TargetPropertyName { get; }
        Type TargetType { get; }
        object GetNewValue(IFormulaEngine engine);
    }
}
