// Written for the belt tensioner: the settings that the belt tensioner monitor dialog is
// given; no file declared it. Its only caller (BeltTensionnerMonitor) reads no member of it, and no
// belt tensioner plugin is in the repo, so it carries none yet.
namespace SimHub.Plugins.OutputPlugins.BeltTensionner
{
    public class BeltTensionnerSettings
    {
    }
}
