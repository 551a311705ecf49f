using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Where the dalratra hardware leds are mapped to logical leds
    /// </summary>
    public class PhysicalMapping : INotifyPropertyChanged
    {
        private PhysicalMapping _sourceRepeatMapping = null;
        private int _physicalIndex;

        private SourceRole sourceRole = SourceRole.Telemetry;
        private bool showZeroBasedPhysicalIndices;
        private bool isEncoderPointer;
        private int encoderIndex;
        private int encoderPositionIndex;
        private int encoderPointerSourceButtonIndex;
        private int sourceIndex;
        private int repeatCount = 1;
        private RepeatMode repeatMode;
        private int repeatSourcePosition;


        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A repeated led reads its source index and repeat mode from the first led of its run; a
        /// led not in a run uses itself.
        /// </summary>
        [JsonIgnore]
        public PhysicalMapping EffectiveMapping => SourceRepeatMapping ?? this;

        public bool IsRepeatMapping => SourceRepeatMapping != null;

        [JsonIgnore]
        public PhysicalMapping SourceRepeatMapping
        {
            get => _sourceRepeatMapping;
            set
            {
                if (Equals(_sourceRepeatMapping, value))
                {
                    return;
                }

                // The old and new source are both passed on so the change handler can move the
                // PropertyChanged subscription from one to the other.
                var previous = SourceRepeatMapping;
                _sourceRepeatMapping = value;
                Notify(nameof(EffectiveMapping));
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(IsRepeatMapping));
                var newValue = SourceRepeatMapping;
                OnSourceRepeatMappingChanged(previous, newValue);
                Notify(nameof(SourceRepeatMapping));
            }
        }

        /// <summary>
        /// Cascaded value to dependent property
        /// </summary>
        private void OnSourceRepeatMappingChanged(PhysicalMapping oldMapping, PhysicalMapping newMapping)
        {
            if (oldMapping != null)
            {
                oldMapping.PropertyChanged -= OldMapping_PropertyChanged;
            }
            if (newMapping != null)
            {
                // Unsubscribing before subscribing keeps the handler from being attached twice
                // when the same source is set again.
                newMapping.PropertyChanged -= OldMapping_PropertyChanged;
                newMapping.PropertyChanged += OldMapping_PropertyChanged;
            }
            RaisePropertyChanged(this, nameof(EffectiveSourceIndex));
        }

        /// <summary>
        /// Forwards source index and repeat mode changes on the run's source, since both feed this
        /// led's effective index.
        /// </summary>
        private void OldMapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SourceIndex) || e.PropertyName == nameof(RepeatMode))
            {
                RaisePropertyChanged(this, nameof(EffectiveSourceIndex));
            }
        }

        public SourceRole SourceRole
        {
            get => sourceRole;
            set
            {
                if (sourceRole == value)
                {
                    return;
                }

                sourceRole = value;
                Notify(nameof(HasSource));
                Notify(nameof(SourceRole));
            }
        }

        /// <summary>
        /// Index of the associated role
        /// </summary>
        public int SourceIndex
        {
            get => sourceIndex;
            set
            {
                if (sourceIndex == value)
                {
                    return;
                }

                sourceIndex = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(SourceIndex));
            }
        }

        /// <summary>
        /// The offset is the led's position in its run, applied by the source's mode; for example
        /// source index 5, position 2 gives 7 when incrementing and 3 when decrementing.
        /// </summary>
        private int GetRepeatOffset()
        {
            switch (EffectiveMapping.RepeatMode)
            {
                case RepeatMode.Simple:
                    return 0;
                case RepeatMode.IncrementSource:
                    return RepeatSourcePosition;
                case RepeatMode.DecrementSource:
                    return -RepeatSourcePosition;
                default:
                    return 0;
            }
        }

        [JsonIgnore]
        public int EffectiveSourceIndex
        {
            get
            {
                return EffectiveMapping.SourceIndex + GetRepeatOffset();
            }
            // Writes the led's own SourceIndex, which a repeated led does not read, because the
            // getter uses the source's index.
            set
            {
                if (EffectiveSourceIndex == value)
                {
                    return;
                }

                SourceIndex = value;
                Notify(nameof(EffectiveSourceIndex));
            }
        }

        /// <summary>
        ///  Do not touch
        /// </summary>
        public int PhysicalIndex
        {
            get => _physicalIndex; set
            {
                if (_physicalIndex == value)
                {
                    return;
                }

                _physicalIndex = value;
                Notify(nameof(PhysicalIndex));
            }
        }

        [JsonIgnore]
        public bool HasSource => SourceRole != SourceRole.Ignore;

        public int RepeatCount
        {
            get => repeatCount; set
            {
                if (repeatCount == value)
                {
                    return;
                }

                // RepeatCountChanged is raised before RepeatCount's own notification so
                // PhysicalMappings rebuilds the runs first.
                repeatCount = value;
                Notify(nameof(HasRepeat));
                OnRepeatCountChanged();
                Notify(nameof(RepeatCount));
                
            }
        }

        [JsonIgnore]
        public bool HasRepeat => RepeatCount > 1;

        public RepeatMode RepeatMode
        {
            get => repeatMode;
            set
            {
                if (repeatMode == value)
                {
                    return;
                }

                repeatMode = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(RepeatMode));
            }
        }

        public int RepeatSourcePosition
        {
            get => repeatSourcePosition;
            set
            {
                if (repeatSourcePosition == value)
                {
                    return;
                }

                repeatSourcePosition = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(RepeatSourcePosition));
            }
        }

        /// <summary>
        /// Display flag copied from PhysicalMappings: physical leds are numbered from 0 instead of 1.
        /// </summary>
        [JsonIgnore]
        public bool ShowZeroBasedPhysicalIndices
        {
            get => showZeroBasedPhysicalIndices;
            set
            {
                if (showZeroBasedPhysicalIndices == value)
                {
                    return;
                }

                showZeroBasedPhysicalIndices = value;
                Notify(nameof(ShowZeroBasedPhysicalIndices));
            }
        }

        /// <summary>
        /// A button led that shows one position of an encoder, lit from the given source button.
        /// </summary>
        public bool IsEncoderPointer
        {
            get => isEncoderPointer;
            set
            {
                if (isEncoderPointer == value)
                {
                    return;
                }

                isEncoderPointer = value;
                Notify(nameof(IsEncoderPointer));
            }
        }

        public int EncoderIndex
        {
            get => encoderIndex;
            set
            {
                if (encoderIndex == value)
                {
                    return;
                }

                encoderIndex = value;
                Notify(nameof(EncoderIndex));
            }
        }

        public int EncoderPositionIndex
        {
            get => encoderPositionIndex;
            set
            {
                if (encoderPositionIndex == value)
                {
                    return;
                }

                encoderPositionIndex = value;
                Notify(nameof(EffectiveEncoderPositionIndex));
                Notify(nameof(EncoderPositionIndex));
            }
        }

        /// <summary>
        /// Encoder position of the run's source, moved by this led's place in the run like
        /// EffectiveSourceIndex.
        /// </summary>
        [JsonIgnore]
        public int EffectiveEncoderPositionIndex => EffectiveMapping.EncoderPositionIndex + GetRepeatOffset();

        public int EncoderPointerSourceButtonIndex
        {
            get => encoderPointerSourceButtonIndex;
            set
            {
                if (encoderPointerSourceButtonIndex == value)
                {
                    return;
                }

                encoderPointerSourceButtonIndex = value;
                Notify(nameof(EncoderPointerSourceButtonIndex));
            }
        }

        public void OnRepeatCountChanged()
        {
            RepeatCountChanged?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler RepeatCountChanged;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
