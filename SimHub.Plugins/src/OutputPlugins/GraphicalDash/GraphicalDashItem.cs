using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// A dashboard of the dashboards list: its file, its code (its folder's name), its metadata read
    /// from the file and the user's parameters for it.
    /// </summary>
    public class GraphicalDashItem
    {
        private readonly GraphicalDashPluginListModel settings;

        public GraphicalDashItem(string path, GraphicalDashPluginListModel settings)
        {
            this.settings = settings;
            Path = path;
            Code = System.IO.Path.GetFileNameWithoutExtension(path);
            Metadata = ReadMetadata(path);
        }

        public string Path { get; }

        public string Code { get; }

        public string Name => Code;

        /// <summary>Address of the dashboard's page on the program's web server; overlay pages draw no controls or messages of their own.</summary>
        public string GetLocalAdress(bool overlay = false)
        {
            return "http://127.0.0.1:" + GraphicalDashPlugin.WebPort + "/Dash#" + Uri.EscapeDataString(Code) + (overlay ? "|overlay|nocontrols|nomessages" : "");
        }

        public DashboardMetadataBase Metadata { get; }

        [JsonIgnore]
        public GraphicalDashPluginParameters Parameters => settings?.GetParameters(Code) ?? new GraphicalDashPluginParameters();

        /// <summary>
        /// A dashboard with no device scope can be shown on any device; one with a scope only on the
        /// devices it names.
        /// </summary>
        public bool IsAvailableForDevice(string deviceDefinitionId)
        {
            return Metadata.DeviceScope == null || Metadata.DeviceScope.Allows(deviceDefinitionId);
        }

        /// <summary>
        /// Only the "Metadata" part of the file is read; a file without it (or unreadable) gives
        /// empty metadata.
        /// </summary>
        private static DashboardMetadataBase ReadMetadata(string path)
        {
            try
            {
                using (var reader = new JsonTextReader(new StreamReader(path)))
                {
                    var metadata = JObject.Load(reader)["Metadata"];
                    return metadata?.ToObject<DashboardMetadataBase>() ?? new DashboardMetadataBase();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                Logging.Current.Error("Could not read dashboard " + path, ex);
                return new DashboardMetadataBase();
            }
        }

        public override string ToString() => Name;
    }
}
