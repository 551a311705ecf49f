/*
 * Shows the current gear and recolours or blanks it while the car's RPM red line is reached, using
 * a Blinker that keeps state between frames. GetValue runs once per snapshot. It can first hide
 * brief neutral readings, then feeds the blinker the red-line flag and packet time. It then
 * switches TextColor, and BackgroundColor if that option is on, between the normal and blink
 * colours. Runtime colours are kept in _TextColor and _BackgroundColor, but in design mode the
 * getters return the configured gear colours instead. The gear colour setters also raise the
 * displayed colour property they feed.
 */
using ACToolsUtilities.UI;
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System;
using System.ComponentModel;
using System.Windows.Media;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class GearText : StringTextBase
    {
        /// <summary>
        /// One blinker per component keeps timing state across GetValue calls, so the same instance
        /// has to serve every frame.
        /// </summary>
        private Blinker blinker = new Blinker();
        private bool gearBlinkText;
        private bool ignoreNeutralGear;
        private bool gearBlinkBackground;
        /// <summary>
        /// Runtime colours written by GetValue. Both start white, while the configured gear
        /// background defaults to transparent.
        /// </summary>
        private Color _TextColor = Colors.White;
        private Color _BackgroundColor = Colors.White;
        private Color gearBackgroundColor = Colors.Transparent;
        private Color gearBlinkBackgroundColor = Colors.Red;
        private Color gearTextColor = Colors.White;
        private Color gearBlinkTextColor = Colors.Red;
        /// <summary>
        /// lastGear and lastGearTime are used only when IgnoreNeutralGear is on. lastGearTime
        /// starts at DateTime's minimum value, so the first neutral reading is accepted
        /// immediately.
        /// </summary>
        private string lastGear;
        private DateTime lastGearTime;
        /// <summary>
        /// Copied into blinker.BlinkTime on every GetValue call, so a change takes effect on the
        /// next frame.
        /// </summary>
        private int gearBlinkDelay = 100;

        public GearText()
        {
            // Both the no-data text and the designer preview show "N".
            NoDataText = "N";
            DesignerText = "N";
        }

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get
            {
                return "Engine";
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Current Gear";
            }
        }

        [Category("Display")]
        public bool GearBlinkText
        {
            get
            {
                return gearBlinkText;
            }
            set
            {
                if (gearBlinkText == value)
                {
                    return;
                }
                gearBlinkText = value;
                NotifyPropertyChanged("GearBlinkText");
            }
        }

        [Category("Display")]
        public int GearBlinkDelay
        {
            get
            {
                return gearBlinkDelay;
            }
            set
            {
                if (gearBlinkDelay == value)
                {
                    return;
                }
                gearBlinkDelay = value;
                NotifyPropertyChanged("GearBlinkDelay");
            }
        }

        [Category("Text")]
        [Browsable(false)]
        public override Color TextColor
        {
            get
            {
                // In design mode the configured GearTextColor is returned in place of the runtime
                // colour, so the editor previews the setting.
                if (IsDesignMode)
                {
                    return GearTextColor;
                }
                return _TextColor;
            }
            set
            {
                if (Color.Equals(_TextColor, value))
                {
                    return;
                }
                _TextColor = value;
                NotifyPropertyChanged("TextColor");
            }
        }

        [Category("Text")]
        [Browsable(false)]
        public override Color BackgroundColor
        {
            get
            {
                if (IsDesignMode)
                {
                    // In design mode the configured gear background is returned instead of the
                    // runtime background.
                    return GearBackgoundColor;
                }
                return _BackgroundColor;
            }
            set
            {
                if (Color.Equals(_BackgroundColor, value))
                {
                    return;
                }
                _BackgroundColor = value;
                NotifyPropertyChanged("BackgroundColor");
            }
        }

        [Category("Display")]
        public Color GearBackgoundColor
        {
            get
            {
                return gearBackgroundColor;
            }
            set
            {
                if (Color.Equals(gearBackgroundColor, value))
                {
                    return;
                }
                gearBackgroundColor = value;
                // Also raises BackgroundColor, because the design-mode BackgroundColor getter
                // returns this colour.
                NotifyPropertyChanged("BackgroundColor");
                NotifyPropertyChanged("GearBackgoundColor");
            }
        }

        [Category("Display")]
        public bool IgnoreNeutralGear
        {
            get
            {
                return ignoreNeutralGear;
            }
            set
            {
                if (ignoreNeutralGear == value)
                {
                    return;
                }
                ignoreNeutralGear = value;
                NotifyPropertyChanged("IgnoreNeutralGear");
            }
        }

        [Category("Display")]
        public Color GearBlinkBackgroundColor
        {
            get
            {
                return gearBlinkBackgroundColor;
            }
            set
            {
                if (Color.Equals(gearBlinkBackgroundColor, value))
                {
                    return;
                }
                gearBlinkBackgroundColor = value;
                // Also raises BackgroundColor so that bound views re-read the displayed
                // background.
                NotifyPropertyChanged("BackgroundColor");

                NotifyPropertyChanged("GearBlinkBackgroundColor");
            }
        }

        [Category("Display")]
        public bool GearBlinkBackground
        {
            get
            {
                return gearBlinkBackground;
            }
            set
            {
                if (gearBlinkBackground == value)
                {
                    return;
                }
                gearBlinkBackground = value;
                NotifyPropertyChanged("GearBlinkBackground");
            }
        }

        [Category("Display")]
        public Color GearTextColor
        {
            get
            {
                return gearTextColor;
            }
            set
            {
                if (Color.Equals(gearTextColor, value))
                {
                    return;
                }
                gearTextColor = value;
                // Also raises TextColor, because the design-mode TextColor getter returns this
                // value.
                NotifyPropertyChanged("TextColor");
                NotifyPropertyChanged("GearTextColor");
            }
        }

        [Category("Display")]
        public Color GearBlinkTextColor
        {
            get
            {
                return gearBlinkTextColor;
            }
            set
            {
                if (Color.Equals(gearBlinkTextColor, value))
                {
                    return;
                }
                gearBlinkTextColor = value;
                // Also raises TextColor so that bound views re-read the displayed text colour.
                NotifyPropertyChanged("TextColor");
                NotifyPropertyChanged("GearBlinkTextColor");
            }
        }

        public override string GetValue(StatusDataBase newdata)
        {
            // newdata is read without a null check, so a snapshot must always be passed.
            string gear = newdata.Gear;
            if (IgnoreNeutralGear)
            {
                // A neutral reading within 0.5 s of the last recorded gear is replaced by that
                // gear. For example, 3rd at t=0 followed by N at t=0.2 shows "3". N still present
                // at t=0.6 is accepted, recorded and restarts the timer, after which later N
                // readings also show "N".
                if (gear == "N")
                {
                    if ((DateTime.Now - lastGearTime).TotalSeconds > 0.5)
                    {
                        lastGear = gear;
                        lastGearTime = DateTime.Now;
                    }
                    else
                    {
                        gear = lastGear;
                    }
                }
                else
                {
                    // Every non-neutral gear is recorded with the current time, which restarts the
                    // 0.5 s window.
                    lastGear = gear;
                    lastGearTime = DateTime.Now;
                }
            }
            blinker.BlinkTime = GearBlinkDelay;
            // The blinker is given the game's packet time, not wall-clock time, together with
            // whether the red line is reached.
            blinker.SetStatus(newdata.CarSettings_RPMRedLineReached > 0.0, newdata.PacketTime);
            // Blink colours apply only while the red line is reached and IsBlink returns false for
            // this packet time. Below the red line, the normal colours are restored.
            bool useBlinkColors = newdata.CarSettings_RPMRedLineReached > 0.0 && !blinker.IsBlink(newdata.PacketTime);
            if (useBlinkColors)
            {
                // A colour is assigned only when it differs, so frames where nothing switches
                // raise no change.
                if (TextColor != GearBlinkTextColor)
                {
                    TextColor = GearBlinkTextColor;
                }

                // The background is changed only when GearBlinkBackground is on. Otherwise it
                // keeps whatever value it already had.
                if (GearBlinkBackground && BackgroundColor != GearBlinkBackgroundColor)
                {
                    BackgroundColor = GearBlinkBackgroundColor;
                }
            }
            else
            {
                if (TextColor != GearTextColor)
                {
                    TextColor = GearTextColor;
                }
                if (GearBlinkBackground && BackgroundColor != GearBackgoundColor)
                {
                    BackgroundColor = GearBackgoundColor;
                }
            }
            if ((GearBlinkText & useBlinkColors))
            {
                // Returns a single space, blanking the gear while blink colours are active and
                // GearBlinkText is on. With two bools, & gives the same result as &&.
                return " ";
            }
            return gear;
        }
    }
}
