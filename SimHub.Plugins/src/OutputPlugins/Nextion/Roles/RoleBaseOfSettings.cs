// Written for the Nextion plugin: the base of the component roles that keep typed settings
// (RoleBase<SettingsType, SettingsEditor> adds their editor): the settings are stored in the mapping
// file as JSON (IRole.Settings, written by RoleConverter after the role's type name).
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using NextionCommon.HMI;
using NextionCommon.Mapping;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public abstract class RoleBase<SettingsType> : IRole where SettingsType : new()
    {
        public SettingsType SettingsInstance { get; set; } = new SettingsType();

        public abstract IEnumerable<NextionComponentType> AllowedTypes { get; }

        public abstract IEnumerable<IRoleValueProvider> GetValueProviders();

        public abstract string GetTitle();

        /// <summary>
        /// The component the role is given to.
        /// </summary>
        public ComponentMapping Mapping { get; private set; }

        public void Init(ComponentMapping mapping)
        {
            Mapping = mapping;
        }

        public string Settings
        {
            get => JsonConvert.SerializeObject(SettingsInstance);
            set => SettingsInstance = (string.IsNullOrEmpty(value) ? default : JsonConvert.DeserializeObject<SettingsType>(value)) ?? new SettingsType();
        }

        public abstract Control SettingsControl { get; }
    }
}
