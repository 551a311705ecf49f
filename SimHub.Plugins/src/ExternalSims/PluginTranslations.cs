// Written for SimHub.Plugins: the text keys that CustomSupportedGameManagerConfigurationUI.xaml shows through
// {localization:Localization}; no file declared them. Each key is its own English text.
namespace SimHub.Plugins.ExternalSims
{
    public static class PluginTranslations
    {
        public const string GENERAL = "General";
        public const string NAME = "Name";
        public const string ICON = "Icon";
        public const string MANAGER_VERSION = "Manager version";
        public const string GAME_FAMILY = "Game family";
        public const string GAME_DETECTION__PROCESS = "Game detection process";
        public const string TELEMETRY_TRANSPORT = "Telemetry transport";
        public const string FIELDS = "Fields";
    }
}
