/*
 * Keeps a default LED color array and four color presets built from it, tracks which preset is
 * active, and raises property-change notifications so a bound view stays current. Setting
 * DefaultColors rebuilds DefaultLedResult and prompts views to re-read the preset list and active
 * preset. Reading AvailablePresets fills Presets once defaults exist. ActivePreset resolves the
 * stored ActivePresetId against that list and refreshes every preset's IsActive flag.
 * GetActiveColorResult is the output: the active preset's LED result, or the default one when
 * there is no preset. It can also build an optional color editor control, from a factory or from a
 * type.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public class DefaultColorManager: INotifyPropertyChanged
    {
        private Thickness _focusedAreaPreviewMargin;
        private LedResult _defaultLedResult;
        private Color[] _defaultColors;
        private Type _colorEditorType;
        private Func<Control> _colorEditorFactory;
        private Guid _activePresetId;

        [JsonIgnore]
        public Thickness FocusedAreaPreviewMargin
        {
            get => _focusedAreaPreviewMargin;
            set
            {
                if (_focusedAreaPreviewMargin == value)
                {
                    return;
                }

                _focusedAreaPreviewMargin = value;
                OnPropertyChanged(nameof(FocusedAreaPreviewMargin));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public LedResult GetActiveColorResult()
        {
            // Reading ActivePreset also fills the preset list and resets the IsActive flags. With
            // no presets (DefaultColors never set and nothing deserialized), the result is
            // DefaultLedResult, which is itself null until DefaultColors is assigned.
            return ActivePreset?.CurrentLedResult ?? DefaultLedResult;
        }

        [JsonIgnore]
        public LedResult DefaultLedResult
        {
            get => _defaultLedResult;
            private set
            {
                if (Equals(_defaultLedResult, value))
                {
                    return;
                }

                _defaultLedResult = value;
                OnPropertyChanged(nameof(DefaultLedResult));
            }
        }

        [JsonIgnore]
        public Color[] DefaultColors
        {
            get => _defaultColors;
            set
            {
                // Equals on arrays compares references, so assigning a new array with identical
                // colors still counts as a change. Changing elements of the current array in place
                // does not.
                if (Equals(_defaultColors, value))
                {
                    return;
                }

                _defaultColors = value;
                // AvailablePresets and ActivePreset only generate presets once DefaultColors is
                // non-null, so views re-read them here. DefaultLedResult is rebuilt before the
                // DefaultColors notification, so listeners to it already see the new result.
                OnPropertyChanged(nameof(AvailablePresets));
                OnPropertyChanged(nameof(ActivePreset));
                OnDefaultColorsChanged();
                OnPropertyChanged(nameof(DefaultColors));
            }
        }

        private void OnDefaultColorsChanged()
        {
            // Converts the whole default array into the LED result used when no preset is active.
            DefaultLedResult = LedResult.ToLedResult(null, DefaultColors);
        }

        [JsonIgnore]
        public Type ColorEditorType
        {
            get => _colorEditorType;
            set
            {
                if (_colorEditorType == value)
                {
                    return;
                }

                _colorEditorType = value;
                // HasColorEditor is derived from this property and the factory, so it is notified
                // as well.
                OnPropertyChanged(nameof(HasColorEditor));
                OnPropertyChanged(nameof(ColorEditorType));
            }
        }

        [JsonIgnore]
        public Func<Control> ColorEditorFactory
        {
            get => _colorEditorFactory;
            set
            {
                if (Equals(_colorEditorFactory, value))
                {
                    return;
                }

                _colorEditorFactory = value;
                OnPropertyChanged(nameof(HasColorEditor));
                OnPropertyChanged(nameof(ColorEditorFactory));
            }
        }
        [JsonIgnore]
        public bool HasColorEditor => ColorEditorFactory != null || ColorEditorType != null;
        public Control CreateControlEditor()
        {
            // When both a factory and a type are set, the factory wins.
            if (ColorEditorFactory != null)
            {
                return ColorEditorFactory();
            }

            if (ColorEditorType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // without one. A type that is not a Control yields null through the as cast.
                return Activator.CreateInstance(ColorEditorType) as Control;
            }

            return null;
        }

        [JsonIgnore]
        public ObservableCollection<DefaultColorManagerPreset> AvailablePresets
        {
            get
            {
                // Until defaults exist, presets are not generated, so this returns only what
                // Presets already holds, for example deserialized entries or nothing.
                if (DefaultColors != null)
                {
                    Presets.SetSize(4, index => CreatePreset(index));
                }

                return Presets;
            }
        }

        private Color[] GetColorArray(Color color)
        {
            // Each preset gets one color per default LED. For example, 12 default colors give 12
            // red entries. This needs DefaultColors to be non-null, which holds because
            // CreatePreset is only reached after the null check in AvailablePresets.
            var result = new Color[DefaultColors.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = color;
            }

            return result;
        }
        private DefaultColorManagerPreset CreatePreset(object index)
        {
            // Indexes 1, 2 and 3 become solid red, green and blue. Index 0 and any other value,
            // including a non-int, get a copy of the defaults.
            if (index is int intIndex)
            {
                switch (intIndex)
                {
                    case 1:                        
                        return new DefaultColorManagerPreset()
                        {
                            CurrentColor = GetColorArray(Color.Red)
                        };
                    case 2:                        
                        return new DefaultColorManagerPreset()
                        {
                            CurrentColor = GetColorArray(Color.Green)
                        };
                    case 3:                        
                        return new DefaultColorManagerPreset()
                        {
                            CurrentColor = GetColorArray(Color.Blue)
                        };
                }
            }

            return new DefaultColorManagerPreset()
            {
                CurrentColor = (DefaultColors ?? new Color[] { }).ToArray()
            };
        }

        [JsonProperty]
        private ObservableCollection<DefaultColorManagerPreset> Presets { get; } = new ObservableCollection<DefaultColorManagerPreset>();

        /// <summary>
        /// The stored selection. It may name no existing preset, and it is Guid.Empty after
        /// ActivePreset is set to null.
        /// </summary>
        public Guid ActivePresetId
        {
            get => _activePresetId;
            set
            {
                if (_activePresetId == value)
                {
                    return;
                }

                _activePresetId = value;
                OnPropertyChanged(nameof(ActivePreset));
                OnPropertyChanged(nameof(ActivePresetId));
            }
        }

        [JsonIgnore]
        public DefaultColorManagerPreset ActivePreset
        {
            get
            {
                // An unknown id falls back to the first preset. ActivePresetId itself is left
                // unchanged here; only the IsActive flags are updated.
                var preset = AvailablePresets.FirstOrDefault(i => i.Id == ActivePresetId) ?? AvailablePresets.FirstOrDefault();
                if (preset != null)
                {
                    UpdateActivePreset(preset.Id);
                }

                return preset;
            }
            set
            {
                // Presets do not override Equals, so this is a reference comparison. Reading
                // ActivePreset here also refreshes the IsActive flags.
                if (Equals(ActivePreset, value))
                {
                    return;
                }

                // Null maps to Guid.Empty, after which the getter resolves to the first preset.
                ActivePresetId = value?.Id ?? Guid.Empty;
                UpdateActivePreset(ActivePresetId);
                OnPropertyChanged(nameof(ActivePreset));
            }
        }

        private void UpdateActivePreset(Guid presetId)
        {
            foreach (var preset in AvailablePresets)
            {
                preset.IsActive = preset.Id == presetId;
            }
        }

        internal void NextPreset()
        {
            // Moves from the currently resolved preset to the next one and assigns it through the
            // setter, which updates the id and the IsActive flags.
            ActivePreset = Presets.NextCycleOrFirst(ActivePreset);
        }

        internal void PreviousPreset()
        {
            ActivePreset = Presets.PreviousCycleOrLast(ActivePreset);
        }

        internal void ResetFirstPreset()
        {
            // Restores the first preset (the one built as a copy of the defaults) to a fresh copy
            // of the current DefaultColors.
            var preset = AvailablePresets?.FirstOrDefault();
            if (preset != null)
            {
                preset.CurrentColor = (DefaultColors ?? new Color[] { }).ToArray();
            }
        }
        internal void ClearPresets()
        {
            // After clearing, the next read of AvailablePresets regenerates four presets from the
            // current defaults, provided defaults are set.
            Presets?.Clear();
        }
    }
}
