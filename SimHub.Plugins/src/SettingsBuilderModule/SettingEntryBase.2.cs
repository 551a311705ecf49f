/*
 * Base for every setting entry: carries the identity, label and UI state that all kinds of entry
 * share, and raises PropertyChanged from each setter only on real changes. It is read from JSON
 * through the polymorphic converter keyed by TypeName. Update re-evaluates the enabled and visible
 * formulas with the builder's expression engine. The ShouldSerialize methods keep default or blank
 * members out of saved JSON. Parent and Collection are runtime links and are not saved.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// The converter picks the class by the saved TypeName, so a saved entry loads only while a
    /// class of that name exists.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(AbstractConverter<ISettingEntry>))]
    public abstract class SettingEntryBase : ISettingEntry, IAbstractSerialize, INotifyPropertyChanged
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written to JSON as the class name that AbstractConverter maps back to a type.
        /// </summary>
        public string TypeName => GetType().Name;

        public abstract bool Shown { get; }
        public abstract object GetValue(string name);
        public abstract IEnumerable<KeyValuePair<string, object>> GetProperties();
        public abstract void CopyValueFrom(ISettingEntry sourceValue);

        private SettingsBuilder _parent;
        [Newtonsoft.Json.JsonIgnore]
        public SettingsBuilder Parent
        {
            get => _parent;
            set
            {
                // Assigning the same builder again does not rerun OnParentChanged.
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                OnParentChanged();
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Runs after Parent changes and before PropertyChanged; GroupEntry uses it to hand the
        /// builder to its children.
        /// </summary>
        public virtual void OnParentChanged() { }

        private bool _isEnabled = true;
        public OutputPlugins.Dash.GLCDTemplating.ExpressionValue IsEnabledFormula { get; } = "";

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool ShouldSerializeIsEnabledFormula() => !string.IsNullOrWhiteSpace(IsEnabledFormula.Expression);
        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility and enabled state are saved only when false, since true is their default.
        /// </summary>
        public bool ShouldSerializeIsVisible() => !IsVisible;
        public bool ShouldSerializeIsEnabled() => !IsEnabled;

        private string _label;

        public string Label
        {
            get => _label;

            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal))
                    return;

                _label = value;
                OnPropertyChanged();
            }
        }

        public bool ShouldSerializeIsVisibleFormula() => !string.IsNullOrWhiteSpace(IsVisibleFormula.Expression);

        public OutputPlugins.Dash.GLCDTemplating.ExpressionValue IsVisibleFormula { get; } = "";

        [Newtonsoft.Json.JsonIgnore]
        public virtual bool ShowUISection => true;

        private SettingsCollection _collection;

        [Newtonsoft.Json.JsonIgnore]
        public SettingsCollection Collection
        {
            get => _collection;
            set
            {
                if (Equals(_collection, value))
                {
                    return;
                }

                _collection = value;
                OnPropertyChanged();
            }
        }

        public virtual void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            // A null exclusion set is treated as empty.
            toExclude = toExclude ?? new();
            if (toExclude.Contains(this))
                return;

            // The current state, as 1 or 0, is passed as the default, and any result above zero
            // counts as true: 0.5 enables, 0 or -1 disables.
            IsEnabled = settingsBuilder.NCalcEngine.ParseValueOrDefault(IsEnabledFormula, IsEnabled ? 1 : 0) > 0;
            IsVisible = settingsBuilder.NCalcEngine.ParseValueOrDefault(IsVisibleFormula, IsVisible ? 1 : 0) > 0;
        }

        /// <summary>
        /// JsonProperty lets the private setter restore a saved Id; new entries get a fresh Guid
        /// from the field initializer.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public Guid Id
        {
            get => _id;
            private set
            {
                if (_id.Equals(value))
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        private Guid _id = Guid.NewGuid();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
