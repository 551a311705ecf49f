/*
 * Keeps the tone settings, renderer and serialization of SingleToneOutput but returns null for
 * both the edit and title controls, so it shows no user interface of its own.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio;
using System.Windows.Controls;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio
{
    [Loc.Translate]
    public class NoToneOutput : SingleToneOutput
    {
        protected override UserControl GetEditControl()
        {
            return null;
        }

        protected override UserControl GetTitleControl()
        {
            return null;
        }
    }
}
