/*
 * Pairs a display name with a command string; the constructor sets both, and both stay settable.
 */
namespace GameReaderCommon.Launcher
{
    public class SteamStartupOption
    {
        public SteamStartupOption(string name, string command)
        {
            this.Name = name;
            this.Command = command;
        }

        public string Name { get; set; }
        public string Command { get; set; }
    }
}
