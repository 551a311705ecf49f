/*
 * Base for outputs that drive audio. On top of the shared output settings, each subclass must
 * supply a renderer for a given effect and its container, and that renderer turns effect values
 * into sound parameters.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio.Title;
using System.Windows.Controls;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio
{
    [Loc.Translate]
    public abstract class AudioOutputBase : OutputBase
    {
        public abstract IAudioRenderer GetRenderer(EffectBase effect, EffectsContainerBase container);
    }
}
