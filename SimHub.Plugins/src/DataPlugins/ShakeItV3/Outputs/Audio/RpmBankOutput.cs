/*
 * Audio output that plays an engine sound bank for RPM effects. It stores the chosen engine mode
 * and exposes it to the editor as two mutually exclusive flags. It creates RpmBankRenderer
 * instances, which read that mode to pick the bank.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio;
using System.Windows.Controls;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio
{
    [Loc.Translate]
    public class RpmBankOutput : AudioOutputBase
    {
        /// <summary>
        /// Defaults to 3, so UseBank3 starts out selected.
        /// </summary>
        private int engineMode = 3;

        protected override UserControl GetEditControl()
        {
            return new RPMBankOutput() { DataContext = this };
        }

        protected override UserControl GetTitleControl()
        {
            return null;
        }

        public override IAudioRenderer GetRenderer(EffectBase effect, EffectsContainerBase container)
        {
            // The effect is cast with as, so the renderer expects an RPMEffect.
            return new RpmBankRenderer(effect as RPMEffect, this, container);
        }

        public int EngineMode
        {
            get { return engineMode; }
            set
            {
                if (engineMode == value) return;
                engineMode = value;
                // Notifies both flag properties because both are derived from EngineMode.
                OnPropertyChanged(nameof(UseBank1));
                OnPropertyChanged(nameof(UseBank3));
                OnPropertyChanged(nameof(EngineMode));
            }
        }

        public bool UseBank1
        {
            get { return EngineMode == 1; }
            set
            {
                if (UseBank1 == value) return;
                // Clearing a flag leaves EngineMode unchanged. The notification that follows makes
                // bound controls read the unchanged flag back.
                if (value) EngineMode = 1;
                OnPropertyChanged(nameof(UseBank1));
            }
        }
        public bool UseBank3
        {
            get { return EngineMode == 3; }
            set
            {
                if (UseBank3 == value) return;
                if (value) EngineMode = 3;
                OnPropertyChanged(nameof(UseBank3));
            }
        }
    }
}
