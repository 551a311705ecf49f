/*
 * Stores settings for an engine effect: a maximum output range, an optional speed cutoff, an
 * effect shape, and V2 frequency and gain values for the idle, min and high levels. Each setter
 * skips unchanged values and otherwise raises NotifyPropertyChanged. EngineEffectShape also raises
 * its own EngineEffectShapeChanged event, which lets listeners react to a shape change without
 * filtering generic property notifications.
 */
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class EngineEffectSettings : MotionEffectSettingsBase
    {
        private double _maxOutputRange = 1.5d;
        public double MaxOutputRange
        {
            get => _maxOutputRange;
            set
            {
                if (_maxOutputRange == value) return;

                _maxOutputRange = value;

                NotifyPropertyChanged();
            }
        }

        private bool _stopAtSpeed = false;
        public bool StopAtSpeed
        {
            get => _stopAtSpeed;
            set
            {
                if (_stopAtSpeed == value) return;

                _stopAtSpeed = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// This is the speed threshold used together with StopAtSpeed. The setter stores any value
        /// without a range check.
        /// </summary>
        private double _stopAtSpeedKmh = 40d;
        public double StopAtSpeedKmh
        {
            get => _stopAtSpeedKmh;
            set
            {
                if (_stopAtSpeedKmh == value) return;

                _stopAtSpeedKmh = value;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// With no initializer, the shape starts at the enum's default (zero) value.
        /// </summary>
        private EngineEffectShape _engineEffectShape;
        public event EventHandler EngineEffectShapeChanged;

        public EngineEffectShape EngineEffectShape
        {
            get => _engineEffectShape;
            set
            {
                if (_engineEffectShape == value) return;

                _engineEffectShape = value;

                // The dedicated event fires before PropertyChanged, so its subscribers run before
                // bound views are notified.
                OnEngineEffectShapeChanged();

                NotifyPropertyChanged();
            }
        }

        private void OnEngineEffectShapeChanged()
        {
            // The null-conditional invoke means a change with no subscribers is simply ignored.
            EngineEffectShapeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The V2 defaults are frequencies of 7 (idle), 15 (min) and 50 (high), with gains of 100,
        /// 80 and 100. None of the setters enforce any ordering between these values.
        /// </summary>
        private double _v2_FrequencyMin = 15d;
        public double V2_FrequencyMin
        {
            get => _v2_FrequencyMin;
            set
            {
                if (_v2_FrequencyMin == value) return;

                _v2_FrequencyMin = value;

                NotifyPropertyChanged();
            }
        }

        private double _v2_FrequencyHigh = 50d;
        public double V2_FrequencyHigh
        {
            get => _v2_FrequencyHigh;
            set
            {
                if (_v2_FrequencyHigh == value) return;

                _v2_FrequencyHigh = value;

                NotifyPropertyChanged();
            }
        }


        private double _v2_FrequencyIdle = 7d;
        public double V2_FrequencyIdle
        {
            get => _v2_FrequencyIdle;
            set
            {
                if (_v2_FrequencyIdle == value) return;

                _v2_FrequencyIdle = value;

                NotifyPropertyChanged();
            }
        }

        private double _v2_GainIdle = 100d;
        public double V2_GainIdle
        {
            get => _v2_GainIdle;
            set
            {
                if (_v2_GainIdle == value) return;

                _v2_GainIdle = value;

                NotifyPropertyChanged();
            }
        }

        private double _v2_GainMin = 80d;
        public double V2_GainMin
        {
            get => _v2_GainMin;
            set
            {
                if (_v2_GainMin == value) return;

                _v2_GainMin = value;

                NotifyPropertyChanged();
            }
        }

        private double _v2_GainHigh = 100d;
        public double V2_GainHigh
        {
            get => _v2_GainHigh;
            set
            {
                if (_v2_GainHigh == value) return;

                _v2_GainHigh = value;

                NotifyPropertyChanged();
            }
        }
    }
}
