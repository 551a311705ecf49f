using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// Shows short notices to the user; the program gives the PluginManager its implementation.
    /// </summary>
    public interface IToastManager
    {
        void ShowInformation(string message);

        void ShowInformation(string message, Action onClick);
    }
}
