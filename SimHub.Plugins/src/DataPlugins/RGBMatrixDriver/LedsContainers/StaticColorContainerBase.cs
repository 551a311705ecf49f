/*
 * Paints one rectangle of the result matrix with a color picked from the container's active state
 * and its blink settings. Subclasses decide activity through IsActiveBase and may override
 * UseIdleColor, BlinkingAllowedBase and the parameterless LoadDefaultSettings. Every setter
 * returns early on an unchanged value and otherwise raises change notifications without
 * recalculation. The two blink flags also notify the derived Show* properties that depend on them,
 * so the editor can show or hide those options.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Containers;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using Color = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers
{
    public abstract class StaticColorContainerBase : MatrixContainerBase,
        ILed_IdleColor,
        ILed_DualTimingBlink,
        ILed_Blink,
        ILed_SingleColor,
        ILed_SwitchableDualTimingBlink
    {
        /// <summary>
        /// Starts true, so a new container can be forced active until something clears it.
        /// </summary>
        private bool _canForceActive = true;

        private Color _idleColor = Color.Transparent;
        private Color _idleBlinkingColor = Color.Transparent;

        private Color _color = Color.Red;
        private Color _blinkingColor = Color.Transparent;

        private bool _enableIdleBlinking;
        private bool _blinkEnabled;

        /// <summary>
        /// Starting values here match the DefaultValue attributes on BlinkDelay, OffDelay and
        /// OnDelay, so a new object and one read from JSON that lacks these keys agree.
        /// </summary>
        private int _blinkDelay = 500;

        private bool _dualBlinkTimingEnabled;
        private int _offDelay = 750;
        private int _onDelay = 125;

        /// <summary>
        /// With both sizes at 1, the default fill covers a single cell.
        /// </summary>
        private int _width = 1;
        private int _height = 1;

        protected StaticColorContainerBase()
        {
        }

        /// <summary>
        /// Derived from BlinkEnabled and not serialized, which is why the BlinkEnabled setter
        /// raises a notification for it.
        /// </summary>
        [JsonIgnore]
        public bool ShowIdleBlinkingOptions => BlinkEnabled;

        [JsonIgnore]
        public bool ShowIdleBlinkingColor => BlinkEnabled && EnableIdleBlinking;

        [JsonIgnore]
        public override bool CanForceActive
        {
            get => _canForceActive;
            set
            {
                if (_canForceActive == value)
                    return;

                _canForceActive = value;
                OnPropertyChangedWithoutRecalculation(nameof(CanForceActive));
            }
        }

        public virtual bool UseIdleColor() => true;

        /// <summary>
        /// Newtonsoft.Json calls ShouldSerialize&lt;Name&gt; by convention, so IdleColor is written
        /// only when UseIdleColor returns true.
        /// </summary>
        public bool ShouldSerializeIdleColor() => UseIdleColor();

        public Color IdleColor
        {
            get => _idleColor;
            set
            {
                if (_idleColor == value)
                    return;

                _idleColor = value;
                OnPropertyChangedWithoutRecalculation(nameof(IdleColor));
            }
        }

        public Color IdleBlinkingColor
        {
            get => _idleBlinkingColor;
            set
            {
                if (_idleBlinkingColor == value)
                    return;

                _idleBlinkingColor = value;
                OnPropertyChangedWithoutRecalculation(nameof(IdleBlinkingColor));
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                    return;

                _color = value;
                OnPropertyChangedWithoutRecalculation(nameof(Color));
            }
        }

        public Color BlinkingColor
        {
            get => _blinkingColor;
            set
            {
                if (_blinkingColor == value)
                    return;

                _blinkingColor = value;
                OnPropertyChangedWithoutRecalculation(nameof(BlinkingColor));
            }
        }

        public bool EnableIdleBlinking
        {
            get => _enableIdleBlinking;
            set
            {
                if (_enableIdleBlinking == value)
                    return;

                _enableIdleBlinking = value;
                // ShowIdleBlinkingColor is computed from this flag, so bindings to it must be told
                // before the flag's own notification.
                OnPropertyChangedWithoutRecalculation(nameof(ShowIdleBlinkingColor));
                OnPropertyChangedWithoutRecalculation(nameof(EnableIdleBlinking));
            }
        }

        public bool BlinkEnabled
        {
            get => _blinkEnabled;
            set
            {
                if (_blinkEnabled == value)
                    return;

                _blinkEnabled = value;
                // Both Show* properties read BlinkEnabled, so each is notified when it flips.
                OnPropertyChangedWithoutRecalculation(nameof(ShowIdleBlinkingOptions));
                OnPropertyChangedWithoutRecalculation(nameof(ShowIdleBlinkingColor));
                OnPropertyChangedWithoutRecalculation(nameof(BlinkEnabled));
            }
        }

        /// <summary>
        /// With Populate, a JSON object that lacks this key still sets the property to 500 on load
        /// instead of keeping whatever value it had.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(500)]
        public int BlinkDelay
        {
            get => _blinkDelay;
            set
            {
                if (_blinkDelay == value)
                    return;

                _blinkDelay = value;
                OnPropertyChangedWithoutRecalculation(nameof(BlinkDelay));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(false)]
        public bool DualBlinkTimingEnabled
        {
            get => _dualBlinkTimingEnabled;
            set
            {
                if (_dualBlinkTimingEnabled == value)
                    return;

                _dualBlinkTimingEnabled = value;
                OnPropertyChangedWithoutRecalculation(nameof(DualBlinkTimingEnabled));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(750)]
        public int OffDelay
        {
            get => _offDelay;
            set
            {
                if (_offDelay == value)
                    return;

                _offDelay = value;
                OnPropertyChangedWithoutRecalculation(nameof(OffDelay));
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(125)]
        public int OnDelay
        {
            get => _onDelay;
            set
            {
                if (_onDelay == value) 
                    return;
                
                _onDelay = value;
                OnPropertyChangedWithoutRecalculation(nameof(OnDelay));
            }
        }

        public int Width
        {
            get => _width;
            set
            {
                if (_width == value) 
                    return;
                
                _width = value;
                OnPropertyChangedWithoutRecalculation(nameof(Width));
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (_height == value) 
                    return;
                
                _height = value;
                OnPropertyChangedWithoutRecalculation(nameof(Height));
            }
        }

        /// <summary>
        /// Deliberately empty, so the device kind has no effect on this container.
        /// </summary>
        protected override void SetDeviceKindInternal(DeviceKind deviceKind)
        {
            //Do not use Device Kind
        }

        public override MultiMatrixResult SetResultBase(LedsGameData data, MultiMatrixResult result, List<RGBMatrixProfile> includedFrom)
        {
            // ForceActive paints the active colors even when IsActiveBase returns false.
            if (IsActiveBase(data) || ForceActive)
            {
                // The blinking color is used only when BlinkEnabled is set and IsBlinking returns
                // true for the allowance that BlinkingAllowedBase gives.
                var usesBlinkingColor = BlinkEnabled && this.IsBlinking(BlinkingAllowedBase(data));
                // StartPositionMatrix is reduced by one before the fill, so a start position of 1
                // passes 0; the rectangle is Width by Height.
                result.Fill(StartPositionMatrix - 1, 0, 0, Width, Height,
                    usesBlinkingColor ? BlinkingColor : Color);
            }
            else
            {
                // The idle blinking color also needs EnableIdleBlinking; for example, with
                // BlinkEnabled true and EnableIdleBlinking false, IdleColor is painted on every
                // frame.
                var usesBlinkingColor = BlinkEnabled && this.IsBlinking(BlinkingAllowedBase(data));
                result.Fill(StartPositionMatrix - 1, 0, 0, Width, Height,
                    usesBlinkingColor && EnableIdleBlinking ? IdleBlinkingColor : IdleColor);
            }

            return result;
        }

        protected virtual bool BlinkingAllowedBase(LedsGameData data) => true;

        /// <summary>
        /// Because UseIdleColor returns true by default, the container counts as active even when
        /// IsActiveBase is false, which lets the idle branch of SetResultBase paint IdleColor; a
        /// subclass returning false makes activity follow IsActiveBase alone.
        /// </summary>
        protected override bool IsActive(LedsGameData data) => UseIdleColor() || IsActiveBase(data);

        protected abstract bool IsActiveBase(LedsGameData data);

        /// <summary>
        /// Ignores the device kind and forwards to the parameterless overload, which is the one
        /// subclasses override.
        /// </summary>
        public override void LoadDefaultSettings(DeviceKind deviceKind)
        {
            LoadDefaultSettings();
        }

        public virtual void LoadDefaultSettings()
        {
        }

        protected override UserControl GetEditControl() => new StaticColorContainerEditor();
    }
}
