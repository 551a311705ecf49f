using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Missed gear container: the shifter input bound to GearEngagedAction says a gear is engaged;
    /// while the game still reports neutral with the clutch up, the effect grinds with the RPMs.
    /// </summary>
    [ShakeItContainerMetadata(22, "Missed gear", "Provides feedback when a gear is engaged on the shifter but not in the game", "Gear")]
    public class GearMissedContainer : EffectsContainerBase<ToneOutput>
    {
        private SimpleGammaFilter filter = new SimpleGammaFilter();
        private bool gearEngaged;

        public GearMissedContainer()
        {
            // Held while the shifter is in a gear slot: press engages, release disengages.
            GearEngagedAction = new DynamicButtonAction("GearEngaged",
                (p, s) => GearEngaged = true,
                (p, s) => GearEngaged = false,
                null, UpdateControlStatus, null, false, PressType.ShortAndLongPress, false);
        }

        /// <summary>
        /// The container holds only this one effect.
        /// </summary>
        [JsonIgnore]
        public EffectBase MissedGear { get; } = new MissedGearEffect("Missed gear");

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return MissedGear;
            }
        }

        public DynamicButtonAction GearEngagedAction { get; }

        /// <summary>
        /// The action is saved only when it is defined.
        /// </summary>
        public bool ShouldSerializeGearEngagedAction() => GearEngagedAction.IsDefined();

        /// <summary>
        /// The base actions come first, then the gear action.
        /// </summary>
        public override IEnumerable<DynamicButtonAction> GetDynamicActions()
        {
            foreach (var action in base.GetDynamicActions())
                yield return action;
            yield return GearEngagedAction;
        }

        /// <summary>
        /// Shifter state at runtime, driven by the action's press and release; it is never saved.
        /// </summary>
        [JsonIgnore]
        public bool GearEngaged
        {
            get => gearEngaged;
            set
            {
                // An unchanged value raises no notification.
                if (gearEngaged == value)
                    return;
                gearEngaged = value;
                OnPropertyChanged(nameof(GearEngaged));
            }
        }

        public override FilterBase Filter => filter;

        /// <summary>
        /// New audio outputs start at 30.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 30;

        protected override UserControl GetEditControl() => new UI.Effects.MissedGear { DataContext = this };
    }
}
