using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings
{
    /// <summary>The settings of an RGB device (LED strip or matrix) that the common RGB screens edit.</summary>
    public interface IRGBSettings
    {
        bool TestModeEnabled { get; set; }
    }

    /// <summary>RGB settings holding the effects that their profiles can create.</summary>
    public interface IRGBSettings<TProfile, TFactory> : IRGBSettings
    {
        List<TFactory> ContainerFactories { get; }
    }
}
