// using TaltaZa.MVVM;

namespace SimHub.Plugins.Motion.Core.Models
{
    /// <summary>
    /// Holds no settings; its only member is a parameterless constructor.
    /// </summary>
    public class MotionPluginSettings
    {
        public MotionPluginSettings()
        {
        }
    }
}
