// Written for the device descriptor builder: the program's toast notifications, which its windows name through Configuration.
namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>The running PluginManager's toast notifications (null before the program starts one).</summary>
        public static IToastManager ToastManager => PluginManager.GetInstance()?.ToastManager;
    }
}
