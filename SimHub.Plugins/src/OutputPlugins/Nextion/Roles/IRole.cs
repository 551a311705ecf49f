/*
 * A role attached to a display component mapping. It holds a Settings string, lists the component
 * types it allows, and offers a WPF settings control, a title and value providers. Init receives
 * the mapping, and JSON goes through RoleConverter.
 */
using Newtonsoft.Json;
using NextionCommon.HMI;
using NextionCommon.Mapping;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    [JsonConverter(typeof(RoleConverter))]
    public interface IRole
    {
        string Settings { get; set; }
        IEnumerable<NextionComponentType> AllowedTypes { get; }
        Control SettingsControl { get; }
        IEnumerable<IRoleValueProvider> GetValueProviders();
        string GetTitle();
        void Init(ComponentMapping mapping);
    }
}
