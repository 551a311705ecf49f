/*
 * Draws one solid block of LedCount LEDs for effects whose on/off condition comes from a subclass
 * through IsActiveBase. IsActive is fixed to true, so SetResultBase runs on every frame the effect
 * is enabled and chooses the colour itself: Color, or BlinkingColor when the blink check holds,
 * while the condition or ForceActive is true, and IdleColor otherwise. Every setting is a
 * field-backed property that raises a change notice only when its value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Containers;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    /// <summary>
    /// Lights LedCount LEDs in Color (or BlinkingColor during a blink) while IsActiveBase holds,
    /// and in IdleColor otherwise. Subclasses supply only the condition.
    /// </summary>
    public abstract class StaticColorContainerBase : LedsContainerBase, ILed_LedCount, ILed_SingleColor, ILed_IdleColor, ILed_SwitchableBlink, ILed_SwitchableDualTimingBlink
    {
        /// <summary>
        /// One LED by default.
        /// </summary>
        private int ledCount = 1;
        private Color color = Color.Red;
        /// <summary>
        /// Defaults to transparent, as does idleColor below.
        /// </summary>
        private Color blinkingColor = Color.Transparent;
        private Color idleColor = Color.Transparent;
        private bool blinkEnabled;
        /// <summary>
        /// The same value the DefaultValue attribute on BlinkDelay gives.
        /// </summary>
        private int blinkDelay = 500;
        private bool dualBlinkTimingEnabled;
        private int onDelay = 125;
        private int offDelay = 750;

        public int LedCount
        {
            get => ledCount;
            set { if (ledCount == value) return; ledCount = value; OnProfileUpdated(nameof(LedCount)); }
        }

        public Color Color
        {
            get => color;
            set { if (color == value) return; color = value; OnProfileUpdated(nameof(Color)); }
        }

        public Color BlinkingColor
        {
            get => blinkingColor;
            set { if (blinkingColor == value) return; blinkingColor = value; OnProfileUpdated(nameof(BlinkingColor)); }
        }

        public Color IdleColor
        {
            get => idleColor;
            set { if (idleColor == value) return; idleColor = value; OnProfileUpdated(nameof(IdleColor)); }
        }

        public bool BlinkEnabled
        {
            get => blinkEnabled;
            set { if (blinkEnabled == value) return; blinkEnabled = value; OnProfileUpdated(nameof(BlinkEnabled)); }
        }

        /// <summary>
        /// With Populate, settings that were saved without BlinkDelay load as 500 rather than the
        /// int default of 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(500)]
        public int BlinkDelay
        {
            get => blinkDelay;
            set { if (blinkDelay == value) return; blinkDelay = value; OnProfileUpdated(nameof(BlinkDelay)); }
        }

        public bool DualBlinkTimingEnabled
        {
            get => dualBlinkTimingEnabled;
            set { if (dualBlinkTimingEnabled == value) return; dualBlinkTimingEnabled = value; OnProfileUpdated(nameof(DualBlinkTimingEnabled)); }
        }

        public int OnDelay
        {
            get => onDelay;
            set { if (onDelay == value) return; onDelay = value; OnProfileUpdated(nameof(OnDelay)); }
        }

        public int OffDelay
        {
            get => offDelay;
            set { if (offDelay == value) return; offDelay = value; OnProfileUpdated(nameof(OffDelay)); }
        }

        /// <summary>
        /// The subclass's condition; while it is false the block shows IdleColor instead of Color.
        /// </summary>
        protected abstract bool IsActiveBase(LedsGameData data);

        /// <summary>Always active, so the idle colour is drawn while the condition is false.</summary>
        protected override bool IsActive(LedsGameData data) => true;

        public override LedResult SetResultBase(LedsGameData data, LedResult result, List<Profile> includedFrom)
        {
            // ForceActive is checked here as well because IsActive is always true, which makes the
            // check in GetResult irrelevant; this is where ForceActive picks Color over IdleColor.
            var on = IsActiveBase(data) || ForceActive;
            // Blinking alternates the colour with BlinkingColor (transparent by default: LEDs off).
            var fill = on ? (this.IsBlinking(true) ? BlinkingColor : Color) : IdleColor;
            // Fills LedCount entries of the result, which GetResult has already placed at
            // StartPosition - 1.
            result.Fill(LedCount, fill);
            return result;
        }

        protected override UserControl GetEditControl() => new StaticColorContainerEditor();
    }
}
