/*
 * Contract for objects that own settings, exposed read-only as a SettingsCollection named
 * Settings, the same type setting entries hold in their Collection property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.Styles;
using TaltaZa;
using TaltaZa.Extentions;
using TaltaZa.MSBuild;
using WPFUI = SimHub.Plugins.OutputPlugins.GraphicalDash.WPFUI2;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public interface ISettingCollection
    {
        SettingsCollection Settings { get; }
    }
}
