/*
 * Drives an on/off LED image from game telemetry, acting as one light in a shift-light strip. Each
 * UpdateData call reads the newest packet and sets Value, which the inherited toggle logic turns
 * into the on or off image. The pit limiter check runs first and ends the update early. Otherwise
 * the selected mode decides the base state, and while the redline flag is raised a blinker can
 * invert that state over time. The Shift Light properties only raise change notifications; their
 * effect shows up in UpdateData.
 */
using ACToolsUtilities.UI;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon(@"/SimHub.Plugins;component/Resources/comp_shiftlight.png")]
    public class ShiftLightItem : ToggleImageItem
    {
        /// <summary>
        /// Own backing field for the overridden Value, separate from the base class field;
        /// ShowOffImage in the base reads it through the virtual property.
        /// </summary>
        private bool value;
        private ShiftLightMode shiftLightMode = ShiftLightMode.RedLineReached;
        /// <summary>
        /// 1-based position of this LED in the strip, used with TotalLeds to compute the fraction
        /// of the shift-light range at which it lights.
        /// </summary>
        private int ledNumber = 1;
        private int totalLeds = 1;
        private bool redlineBlink = true;
        /// <summary>
        /// Blink period handed to the redline blinker at the start of every update.
        /// </summary>
        private int redlineBlinkDelay = 250;
        private int pitlimiterBlinkDelay = 250;
        private bool pitlimiterBlink = true;
        [JsonIgnore]
        [Browsable(false)]
        public override bool ShowRefreshWarn => false;
        [JsonIgnore]
        [Browsable(false)]
        public override string HelpPath => "DashStudio_Component_ShiftLightItem.md";

        public override string ComponentTypeName => "Shift light";

        [NoBinding]
        [Category("Toggle Image")]
        public override bool Value
        {
            get => this.value; set
            {
                if (this.value == value)
                    return;
                this.value = value;
                this.OnPropertyChanged(nameof(Value));
            }
        }
        [Category("Shift Light")]
        public ShiftLightMode ShiftLightMode { get => this.shiftLightMode; set
            {
                if (this.shiftLightMode == value)
                    return;
                this.shiftLightMode = value;
                this.OnPropertyChanged(nameof(ShiftLightMode));
            }
        }
        [Category("Shift Light")]
        public int LedNumber
        {
            get => this.ledNumber; set
            {
                if (this.ledNumber == value)
                    return;
                this.ledNumber = value;
                this.OnPropertyChanged(nameof(LedNumber));
            }
        }
        [Category("Shift Light")]
        public int TotalLeds
        {
            get => this.totalLeds; set
            {
                if (this.totalLeds == value)
                    return;
                this.totalLeds = value;
                this.OnPropertyChanged(nameof(TotalLeds));
            }
        }
        [Category("Shift Light")]
        public bool RedlineBlink
        {
            get => this.redlineBlink; set
            {
                if (this.redlineBlink == value)
                    return;
                this.redlineBlink = value;
                this.OnPropertyChanged(nameof(RedlineBlink));
            }
        }
        [Category("Shift Light")]
        public int RedlineBlinkDelay
        {
            get => this.redlineBlinkDelay; set
            {
                if (this.redlineBlinkDelay == value)
                    return;
                this.redlineBlinkDelay = value;
                this.OnPropertyChanged(nameof(RedlineBlinkDelay));
            }
        }
        [Category("Shift Light")]
        public int PitlimiterBlinkDelay
        {
            get => this.pitlimiterBlinkDelay; set
            {
                if (this.pitlimiterBlinkDelay == value)
                    return;
                this.pitlimiterBlinkDelay = value;
                this.OnPropertyChanged(nameof(PitlimiterBlinkDelay));
            }
        }
        [Category("Shift Light")]
        public bool PitlimiterBlink
        {
            get => this.pitlimiterBlink; set
            {
                if (this.pitlimiterBlink == value)
                    return;
                this.pitlimiterBlink = value;
                this.OnPropertyChanged(nameof(PitlimiterBlink));
            }
        }
        public override void SetDesignerDefaults()
        {
            base.SetDesignerDefaults();
            this.OnImage = "library:Leds\\Set1\\Red.png";
            this.OffImage = "library:Leds\\Set1\\Off.png";
        }

        /// <summary>
        /// Separate blinkers keep the redline and pit limiter blinking on independent timing state
        /// between updates. Both are driven by the packet time passed in, not by a clock read here.
        /// </summary>
        Blinker blinker = new Blinker();
        Blinker pitLimiterBlinker = new Blinker();
        public override void UpdateData(GameReaderCommon.GameData data, Action<IBindable> postAction)
        {
            // Set on every call, so edits to RedlineBlinkDelay apply without recreating the
            // blinker.
            blinker.BlinkTime = RedlineBlinkDelay;

            bool value = false;
            // Without a running game or a packet, the light is forced off.
            if (data.GameRunning && data.NewData != null)
            {
                // When PitlimiterBlink is enabled, the pit limiter takes priority over every
                // shift-light mode, and the early return skips the RPM logic entirely.
                if (data.NewData.PitLimiterOn > 0 && PitlimiterBlink)
                {
                    value = true;
                    // The pit limiter blinker is updated here, and the result below is read from
                    // it.
                    this.pitLimiterBlinker.SetStatus(data.NewData.PitLimiterOn > 0, data.NewData.PacketTime);
                    // With value true, value XOR (not IsBlink) reduces to IsBlink, so the light
                    // follows the blinker directly.
                    this.Value = value ^ (!this.pitLimiterBlinker.IsBlink(data.NewData.PacketTime));
                    return;
                }
                switch (this.ShiftLightMode)
                {
                    case ShiftLightMode.RedLineReached:
                        value = data.NewData.CarSettings_RPMRedLineReached > 0;
                        break;
                    case ShiftLightMode.ShiftLight1:
                        // The threshold is (LedNumber - 1) / TotalLeds. With LedNumber 3 and
                        // TotalLeds 5, the LED lights once RPMShiftLight1 exceeds 0.4, and LED 1
                        // lights at anything above 0. Math.Max treats a TotalLeds below 1 as 1, so
                        // there is no division by zero.
                        value = data.NewData.CarSettings_RPMShiftLight1 > (this.LedNumber-1) / (double)Math.Max(this.TotalLeds, 1);
                        break;
                    case ShiftLightMode.ShiftLight2:
                        value = data.NewData.CarSettings_RPMShiftLight2 > (this.LedNumber-1) / (double)Math.Max(this.TotalLeds, 1);
                        break;
                }
                if (this.RedlineBlink)
                {
                    if (data.NewData.CarSettings_RPMRedLineReached > 0)
                    {
                        blinker.SetStatus(data.NewData.CarSettings_RPMRedLineReached > 0, data.NewData.PacketTime);
                        // While the redline is reached, the mode's state is kept when IsBlink is
                        // true and inverted when it is false, so the LED alternates between its
                        // state and the opposite.
                        this.Value = value ^ (!blinker.IsBlink(data.NewData.PacketTime));
                    }
                    else
                    {
                        this.Value = value;
                    }
                }
                else
                {
                    this.Value = value;
                }
            }
            else
            {
                this.Value = false;
            }
        }
    }
}
