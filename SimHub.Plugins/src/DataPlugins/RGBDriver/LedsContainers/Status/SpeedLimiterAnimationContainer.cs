/*
 * Draws an animated pattern over the first LedCount LEDs while a game is running with the pit
 * limiter on. LimiterBehavior picks one of three drawing modes in SetResultBase, and each mode is
 * driven by a blink state from IsBlinking. The three Use* flags mirror that enum for the editor,
 * and the LimiterBehavior setter raises change notifications for them. ColorBehaviourEditors ties
 * each color or background editor to one of those flags, and the field initializers supply every
 * default.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Containers;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.LedBehaviourEditors;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "Speed limiter animation", "Speed limited animation", "General", false, true)]
    public class SpeedLimiterAnimationContainer : LedsContainerBase, ILed_LedCount, ILed_Multiple
    {
        /// <summary>
        /// Number of LEDs written, counted from index 0, in every mode.
        /// </summary>
        public int LedCount { get => _ledCount; set { if (_ledCount == value) return; _ledCount = value; NotifyPropertyChanged(nameof(LedCount)); } }

        public Color Color1Alternate { get => _color1Alternate; set { if (_color1Alternate == value) return; _color1Alternate = value; NotifyPropertyChanged(nameof(Color1Alternate)); } }

        public Color Color2Alternate { get => _color2Alternate; set { if (_color2Alternate == value) return; _color2Alternate = value; NotifyPropertyChanged(nameof(Color2Alternate)); } }

        public Color Color1SingleColor { get => _color1SingleColor; set { if (_color1SingleColor == value) return; _color1SingleColor = value; NotifyPropertyChanged(nameof(Color1SingleColor)); } }

        public Color Color2SingleColor { get => _color2SingleColor; set { if (_color2SingleColor == value) return; _color2SingleColor = value; NotifyPropertyChanged(nameof(Color2SingleColor)); } }

        /// <summary>
        /// Delay passed to IsBlinking in both alternate modes; the single-color mode uses
        /// BlinkColor1Delay instead.
        /// </summary>
        public int AlternateDelay { get => _alternateDelay; set { if (_alternateDelay == value) return; _alternateDelay = value; NotifyPropertyChanged(nameof(AlternateDelay)); } }

        /// <summary>
        /// Read only by the Alternate mode: when false, the blink state there stays false, so the
        /// pattern freezes with even LEDs on Color2Alternate and odd LEDs on Color1Alternate.
        /// </summary>
        public bool AlternateEnabled { get => _alternateEnabled; set { if (_alternateEnabled == value) return; _alternateEnabled = value; NotifyPropertyChanged(nameof(AlternateEnabled)); } }

        public int BlinkColor1Delay { get => _blinkColor1Delay; set { if (_blinkColor1Delay == value) return; _blinkColor1Delay = value; NotifyPropertyChanged(nameof(BlinkColor1Delay)); } }

        protected override bool IsActive(LedsGameData data) => data.GameRunning && data.PitLimiterOn;

        /// <summary>
        /// Writes into the result passed in and returns that same object. Alternate and Alternate2
        /// use their own drawing, and any other LimiterBehavior value falls through to the
        /// single-color branch.
        /// </summary>
        public override LedResult SetResultBase(LedsGameData data, LedResult result, List<Profile> includedFrom)
        {
            if (LimiterBehavior == LimiterBehavior.Alternate)
            {
                bool blink = this.IsBlinking(true, AlternateDelay) && AlternateEnabled;

                for (int i = 0; i < LedCount; i++)
                {
                    // Even and odd LEDs take opposite colors and swap on each blink change; with
                    // blink true, index 0 gets Color1Alternate and index 1 gets Color2Alternate.
                    if (i % 2 == 0)
                    {
                        result[i] = blink ? Color1Alternate : Color2Alternate;
                    }
                    else
                    {
                        result[i] = blink ? Color2Alternate : Color1Alternate;
                    }
                }
            }
            else if (LimiterBehavior == LimiterBehavior.Alternate2)
            {
                bool blink = this.IsBlinking(true, AlternateDelay);

                for (int i = 0; i < LedCount; i++)
                {
                    // In the blink phase even LEDs get Color1Alternate, and odd LEDs turn black
                    // only when the background is cleared; otherwise they keep whatever result
                    // already held.
                    if (i % 2 == 0 & blink) result[i] = Color1Alternate;
                    else if (Alternate2BlanckBackground & blink) result[i] = Color.Black;
                    // The other phase is the mirror image: odd LEDs get Color2Alternate and even
                    // LEDs turn black or stay untouched. With a cleared background, blink true
                    // gives Color1, Black, Color1, Black and blink false gives Black, Color2,
                    // Black, Color2.
                    if (i % 2 == 1 && !blink)
                    {
                        result[i] = Color2Alternate;
                    }
                    else if (Alternate2BlanckBackground && !blink)
                    {
                        result[i] = Color.Black;
                    }
                }
            }
            else
            {
                bool blink = this.IsBlinking(true, BlinkColor1Delay);

                for (int i = 0; i < LedCount; i++)
                {
                    // Every LED shows the same color, switching between Color1SingleColor and
                    // Color2SingleColor; with the defaults this is blue then black.
                    result[i] = blink ? Color1SingleColor : Color2SingleColor;
                }
            }

            return result;
        }

        /// <summary>
        /// Not serialized. Yields seven editors, each paired with the Use* flag of the mode it
        /// belongs to, so "Color 1" and "Color 2" appear once for each mode.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override IEnumerable<ControlContainer> ColorBehaviourEditors
        {
            get
            {
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 1", this, IsRestrictedColorSet, x => x.Color1Alternate, x => x.UseAlternate));
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 2", this, IsRestrictedColorSet, x => x.Color2Alternate, x => x.UseAlternate));
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 1", this, IsRestrictedColorSet, x => x.Color1Alternate, x => x.UseAlternate2));
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 2", this, IsRestrictedColorSet, x => x.Color2Alternate, x => x.UseAlternate2));
                yield return ControlContainer(LedBoolEditor.For<SpeedLimiterAnimationContainer>("Clear background", this, x => x.Alternate2BlanckBackground, x => x.UseAlternate2));
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 1", this, IsRestrictedColorSet, x => x.Color1SingleColor, x => x.UseBlinkColor1));
                yield return ControlContainer(LedColorEditorRGB.For<SpeedLimiterAnimationContainer>("Color 2", this, IsRestrictedColorSet, x => x.Color2SingleColor, x => x.UseBlinkColor1));
            }
        }

        /// <summary>
        /// Left empty; this container's defaults come from the field initializers at the end of the
        /// class.
        /// </summary>
        public override void LoadDefaultSettings()
        {
        }

        /// <summary>
        /// Also raises change notifications for the three Use* flags, because their getters are
        /// computed from this value.
        /// </summary>
        public LimiterBehavior LimiterBehavior { get => _limiterBehavior; set { if (_limiterBehavior == value) return; _limiterBehavior = value; NotifyPropertyChanged(nameof(UseBlinkColor1)); NotifyPropertyChanged(nameof(UseAlternate2)); NotifyPropertyChanged(nameof(UseAlternate)); NotifyPropertyChanged(nameof(LimiterBehavior)); } }

        /// <summary>
        /// Not serialized, since it is computed from LimiterBehavior. Setting true switches to
        /// BlinkColor1; setting false changes nothing but still raises a notification. The three
        /// flags therefore behave as a single choice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool UseBlinkColor1
        {
            get => LimiterBehavior == LimiterBehavior.BlinkColor1;
            set
            {
                if (UseBlinkColor1 == value) return;
                if (value) LimiterBehavior = LimiterBehavior.BlinkColor1;
                NotifyPropertyChanged(nameof(UseBlinkColor1));
            }
        }

        /// <summary>
        /// Same pattern as UseBlinkColor1, for the Alternate2 mode.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool UseAlternate2
        {
            get => LimiterBehavior == LimiterBehavior.Alternate2;
            set
            {
                if (UseAlternate2 == value) return;
                if (value) LimiterBehavior = LimiterBehavior.Alternate2;
                NotifyPropertyChanged(nameof(UseAlternate2));
            }
        }

        /// <summary>
        /// Same pattern as UseBlinkColor1, for the Alternate mode, which is the default behavior.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool UseAlternate
        {
            get => LimiterBehavior == LimiterBehavior.Alternate;
            set
            {
                if (UseAlternate == value) return;
                if (value) LimiterBehavior = LimiterBehavior.Alternate;
                NotifyPropertyChanged(nameof(UseAlternate));
            }
        }

        /// <summary>
        /// Read only in Alternate2 mode: when true, LEDs that are not lit in the current phase are
        /// set to black instead of keeping their earlier color.
        /// </summary>
        public bool Alternate2BlanckBackground { get => _alternate2BlanckBackground; set { if (_alternate2BlanckBackground == value) return; _alternate2BlanckBackground = value; NotifyPropertyChanged(nameof(Alternate2BlanckBackground)); } }

        protected override UserControl GetEditControl() => new SpeedLimiterAnimationEditor();

        /// <summary>
        /// Defaults are 16 LEDs, blue and red alternation, blue and black for the single color, a
        /// delay of 500 for both modes, and the Alternate mode with a cleared background.
        /// </summary>
        private int _ledCount = 16;
        private Color _color1Alternate = Color.Blue;
        private Color _color2Alternate = Color.Red;
        private Color _color1SingleColor = Color.Blue;
        private Color _color2SingleColor = Color.Black;
        private int _alternateDelay = 500;
        private bool _alternateEnabled = true;
        private int _blinkColor1Delay = 500;
        private LimiterBehavior _limiterBehavior = LimiterBehavior.Alternate;
        private bool _alternate2BlanckBackground = true;
    }
}
