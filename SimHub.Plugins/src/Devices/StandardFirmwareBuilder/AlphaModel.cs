/*
 * Holds the editable settings for a firmware build: LED strips, an LED matrix, individual LED
 * positions, and a PWM fan with an optional relay. Each class keeps its values in private fields
 * behind properties. A setter returns early when the new value equals the stored one; otherwise it
 * writes the field and raises PropertyChanged with the property's name, so bound views update only
 * on real changes. The classes share no state with each other. The LED position type extends an
 * existing position type and adds a default color plus a flag that decides whether that color is
 * serialized.
 */
using LanleLio.StandardDriver;
using System.ComponentModel;
using System.Drawing;
using TaltaZa.Serial;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    /// <summary>
    /// Selects the strip type held by LedStripDefinition.LedStripKind; the default is Ws2812, the
    /// first member, because enum fields start at zero.
    /// </summary>
    public enum LedStripKind
    {
        Ws2812,
        Apa102,
    }

    /// <summary>
    /// Describes one LED strip; every property is plain data with change notification, and no
    /// setter checks ranges, so a negative LED count or pin is stored as given.
    /// </summary>
    public class LedStripDefinition : INotifyPropertyChanged
    {
        private int ledCount;

        /// <summary>
        /// Number of Leds
        /// </summary>
        public int LedCount
        {
            get { return ledCount; }
            set
            {
                // Skipping equal values keeps a two-way binding from raising a second
                // PropertyChanged when it writes back the value it just read; every setter below
                // uses the same guard.
                if (ledCount == value)
                {
                    return;
                }
                ledCount = value;
                OnPropertyChanged(nameof(LedCount));
            }
        }
        private int dataPin;
        /// <summary>
        /// Data pin
        /// </summary>
        public int DataPin
        {
            get { return dataPin; }
            set
            {
                if (dataPin == value)
                {
                    return;
                }
                dataPin = value;
                OnPropertyChanged(nameof(DataPin));
            }
        }
        private bool rightToLeft;
        /// <summary>
        /// Led strip are sometimes in right to left mode
        /// </summary>
        public bool RightToLeft
        {
            get { return rightToLeft; }
            set
            {
                if (rightToLeft == value)
                {
                    return;
                }
                rightToLeft = value;
                OnPropertyChanged(nameof(RightToLeft));
            }
        }

        private LedStripKind ledStripKind;

        /// <summary>
        /// Led strip type.
        /// </summary>
        public LedStripKind LedStripKind
        {
            get { return ledStripKind; }
            set
            {
                if (ledStripKind == value)
                {
                    return;
                }
                ledStripKind = value;
                OnPropertyChanged(nameof(LedStripKind));
            }
        }

        /// <summary>
        /// Starts at 255 instead of the int default of zero; the setter accepts any int without
        /// clamping.
        /// </summary>
        private int maxBrightness = 255;

        /// <summary>
        /// Brightness limit
        /// </summary>
        public int MaxBrightness
        {
            get { return maxBrightness; }
            set
            {
                if (maxBrightness == value)
                {
                    return;
                }
                maxBrightness = value;
                OnPropertyChanged(nameof(MaxBrightness));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the null-conditional call does nothing instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Settings for an LED matrix; unlike a strip it starts with data pin 6 and brightness 255,
    /// while rotation and layout start at their enum default values.
    /// </summary>
    public class MatrixDefinition : INotifyPropertyChanged
    {
        private int dataPin = 6;
        public int DataPin
        {
            get { return dataPin; }
            set
            {
                if (dataPin == value)
                {
                    return;
                }
                dataPin = value;
                OnPropertyChanged(nameof(DataPin));
            }
        }

        private int maxBrightness = 255;

        public int MaxBrightness
        {
            get { return maxBrightness; }
            set
            {
                if (maxBrightness == value)
                {
                    return;
                }
                maxBrightness = value;
                OnPropertyChanged(nameof(MaxBrightness));
            }
        }

        private MatrixRotation matrixRotation;

        public MatrixRotation MatrixRotation
        {
            get { return matrixRotation; }
            set
            {
                if (matrixRotation == value)
                {
                    return;
                }
                matrixRotation = value;
                OnPropertyChanged(nameof(MatrixRotation));
            }
        }

        private MatrixLayout layout;
        public MatrixLayout Layout
        {
            get { return layout; }
            set
            {
                if (layout == value)
                {
                    return;
                }
                layout = value;
                OnPropertyChanged(nameof(Layout));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Adds a default color to an LED position; the color is kept whatever the flags say, and only
    /// the computed ShouldSerializeDefaultColor reports whether it is meant to be serialized.
    /// </summary>
    public class FirmwareLedPosition : LedPostion
    {
        /// <summary>
        /// Defaults to Red; System.Drawing Color equality also compares how a color was created, so
        /// Color.Red and Color.FromArgb(255, 255, 0, 0) count as different and the setter raises
        /// notifications for that change.
        /// </summary>
        private Color defaultColor = Color.Red;
        public Color DefaultColor
        {
            get { return defaultColor; }
            set
            {
                if (defaultColor == value)
                {
                    return;
                }
                defaultColor = value;

                // Since presence of <defaultcolor> tag indicate ledmode = 1 (commands), we need to notify of changes for this boolean
                OnPropertyChanged(nameof(ShouldSerializeDefaultColor));
                OnPropertyChanged(nameof(DefaultColor));
            }
        }

        public bool ShouldSerializeDefaultColor
        {
            // True only when both conditions hold: a position whose Role is Command but with
            // IsDefaultColor false yields false, and so does any other role with the flag true.
            get { return Role == LedPostionRole.Command && IsDefaultColor; }
        }

        private bool isDefaultColor;
        public bool IsDefaultColor
        {
            get { return isDefaultColor; }
            set
            {
                if (isDefaultColor == value)
                {
                    return;
                }
                isDefaultColor = value;

                // Since presence of <defaultcolor> tag indicate ledmode = 1 (commands), we need to notify of changes for this boolean
                OnPropertyChanged(nameof(ShouldSerializeDefaultColor));
                OnPropertyChanged(nameof(IsDefaultColor));
            }
        }
    }

    /// <summary>
    /// Settings for a PWM fan output and an optional relay; each field's trailing comment names its
    /// matching tag, and the defaults are pin 9, output range 0 to 1023, relay off on pin 1 with a
    /// delay of 2000, and normal logic.
    /// </summary>
    public class FirmwarePWMFan : INotifyPropertyChanged
    {
        private int pwmFans_PIN = 9; // <PWMFANS_PIN>
        public int PWMFANS_PIN
        {
            get { return pwmFans_PIN; }
            set
            {
                if (pwmFans_PIN == value)
                {
                    return;
                }
                pwmFans_PIN = value;
                OnPropertyChanged(nameof(PWMFANS_PIN));
            }
        }
        private int pwmFans_minOuput = 0; // <PWMFANS_MIN_OUTPUT>
        public int PWMFANS_MIN_OUTPUT
        {
            get { return pwmFans_minOuput; }
            set
            {
                if (pwmFans_minOuput == value)
                {
                    return;
                }
                pwmFans_minOuput = value;
                OnPropertyChanged(nameof(PWMFANS_MIN_OUTPUT));
            }
        }
        /// <summary>
        /// No setter keeps min below max, so a PWMFANS_MIN_OUTPUT greater than PWMFANS_MAX_OUTPUT
        /// is stored as given.
        /// </summary>
        private int pwmFans_maxOuput = 1023; // <PWMFANS_MAX_OUTPUT>
        public int PWMFANS_MAX_OUTPUT
        {
            get { return pwmFans_maxOuput; }
            set
            {
                if (pwmFans_maxOuput == value)
                {
                    return;
                }
                pwmFans_maxOuput = value;
                OnPropertyChanged(nameof(PWMFANS_MAX_OUTPUT));
            }
        }

        /// <summary>
        /// The relay pin, delay and reverse-logic values are stored independently of this flag, so
        /// they keep their values while the relay is disabled.
        /// </summary>
        private bool pwmFans_relayEnabled = false; // <PWMFANS_RELAY_ENABLED>
        public bool PWMFANS_RELAY_ENABLED
        {
            get { return pwmFans_relayEnabled; }
            set
            {
                if (pwmFans_relayEnabled == value)
                {
                    return;
                }
                pwmFans_relayEnabled = value;
                OnPropertyChanged(nameof(PWMFANS_RELAY_ENABLED));
            }
        }

        private int pwmFans_relayPin = 1; // <PWMFANS_RELAY_PIN>
        public int PWMFANS_RELAY_PIN
        {
            get { return pwmFans_relayPin; }
            set
            {
                if (pwmFans_relayPin == value)
                {
                    return;
                }
                pwmFans_relayPin = value;
                OnPropertyChanged(nameof(PWMFANS_RELAY_PIN));
            }
        }
        private int pwmFans_relayDelay = 2000; // <PWMFANS_RELAY_DELAY>
        public int PWMFANS_RELAY_DELAY
        {
            get { return pwmFans_relayDelay; }
            set
            {
                if (pwmFans_relayDelay == value)
                {
                    return;
                }
                pwmFans_relayDelay = value;
                OnPropertyChanged(nameof(PWMFANS_RELAY_DELAY));
            }
        }

        private bool pwmFans_relayReverseLogic = false; // <PWMFANS_RELAY_REVERSELOGIC>
        public bool PWMFANS_RELAY_REVERSELOGIC
        {
            get { return pwmFans_relayReverseLogic; }
            set
            {
                if (pwmFans_relayReverseLogic == value)
                {
                    return;
                }
                pwmFans_relayReverseLogic = value;
                OnPropertyChanged(nameof(PWMFANS_RELAY_REVERSELOGIC));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
