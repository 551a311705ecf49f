using System.ComponentModel;
using SimHub.Plugins.Motion.MotionPresets;

namespace SimHub.Plugins.Motion.UI.Configuration
{
    public class PresetSelectionItem : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isPrimaryTwoDof;
        /// <summary>
        /// Starts true, so a new item counts as compatible until something sets this to false.
        /// </summary>
        private bool isCompatible = true;

        /// <summary>
        /// The preset is stored as given and never replaced, because Preset is get-only; IsTwoDof
        /// dereferences it on every read.
        /// </summary>
        public PresetSelectionItem(MotionHardwarePreset preset)
        {
            Preset = preset;
        }

        public MotionHardwarePreset Preset { get; }

        /// <summary>
        /// Computed from the preset on each read rather than stored, and it raises no change
        /// notification of its own.
        /// </summary>
        public bool IsTwoDof => Preset.CanUsePrimaryGeometryAsSecondary();

        public bool IsPrimaryTwoDof
        {
            get => isPrimaryTwoDof;
            set
            {
                // This guard makes PropertyChanged fire only on a real change, so assigning the
                // current value does nothing.
                if (isPrimaryTwoDof == value)
                {
                    return;
                }

                isPrimaryTwoDof = value;
                // Raised after the field is updated, so handlers that read the property see the
                // new value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPrimaryTwoDof)));
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public bool IsCompatible
        {
            get => isCompatible;
            set
            {
                if (isCompatible == value)
                {
                    return;
                }

                isCompatible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCompatible)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
