/*
 * A role lists the component types it allows, supplies value providers, a title, settings text and
 * a WPF settings control, and is initialised with a ComponentMapping; Newtonsoft.Json serialises
 * it through RoleConverter. Each value provider names a target property and type and computes a
 * new value from an IFormulaEngine.
 */
using NextionCommon.HMI;
using NextionCommon.Mapping;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    [JsonConverter(typeof(RoleConverter))]
    public interface IRole
    {
        IEnumerable<NextionComponentType> AllowedTypes { get; }
        IEnumerable<IRoleValueProvider> GetValueProviders();
        string GetTitle();

        void Init(ComponentMapping mapping);

        string Settings { get; set; }

        Control SettingsControl { get; }
    }
    public interface IRoleValueProvider
    {
        string TargetPropertyName { get; }
        Type TargetType { get; }

        object GetNewValue(IFormulaEngine engine);
    }
}
