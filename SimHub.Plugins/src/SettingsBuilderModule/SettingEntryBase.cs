/*
 * Common base for every node in the settings tree. It handles identity, parent links, scope
 * lookup, change notification and formula-driven state. Each entry has a GUID Id, a Parent
 * container and a SettingsRoot; walking Parent upward finds the enclosing scope containers whose
 * keys form the entry's scope path. Update evaluates the enabled, visible and label formulas with
 * the root's expression engine, using the current values as fallbacks. The ShouldSerialize methods
 * leave out values that are at their defaults, and subclasses react to store changes through
 * StoreChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// Deserialization uses AbstractConverter, which picks the concrete class from the serialized
    /// TypeName.
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<ISettingEntry>))]
    public abstract class SettingEntryBase : ISettingEntry, IAbstractSerialize, INotifyPropertyChanged
    {
        public SettingEntryBase()
        {
            // Each formula is given this entry as its scope; the formula properties are get-only,
            // so this is set once per instance.
            IsEnabledFormula.SettingScope = this;
            IsVisibleFormula.SettingScope = this;
            LabelFormula.SettingScope = this;
        }
        
        
        private ExternalSettingsValuesStoreSettings externalSettingsValuesStore;

        /// <summary>
        /// Returns the nearest ancestor that is a scope, or null if there is none; the entry itself
        /// is never considered.
        /// </summary>
        public virtual ISettingContainer GetCurrentScope()
        {
            var container = Parent;
            while (container!=null)
            {
                if (container.IsScope)
                {
                    return container;
                }

                container = container.Parent;
            }

            return null;
        }

       
       

        /// <summary>
        /// Example: an entry in scope "Inner", nested in scope "Outer", collects ["Inner.",
        /// "Outer."] (innermost first) and returns ".Inner..Outer.". Null keys are skipped, and no
        /// scopes gives "".
        /// </summary>
        protected string GetScopeTreeName()
        {
            var scopeKeys = new List<string>();
            var container = Parent;

            while (container != null)
            {
                if (container.IsScope)
                {
                    var key = container.GetScopeKey();
                    if (key != null)
                    {
                        scopeKeys.Add(key);
                    }
                }

                container = container.Parent;
            }

            if (!scopeKeys.Any())
            {
                return "";
            }

            return "." + string.Join(".", scopeKeys);
        }

        [JsonIgnore]
        public ExternalSettingsValuesStoreSettings ExternalSettingsValuesStore
        {
            get => externalSettingsValuesStore;
            // Only SetExternalSettingsValuesStore can change it; StoreChanged runs before
            // PropertyChanged so that subclasses rebind first.
            private set
            {
                if (Equals(externalSettingsValuesStore, value))
                {
                    return;
                }

                externalSettingsValuesStore = value;
                StoreChanged();
                RaisePropertyChanged(nameof(ExternalSettingsValuesStore));
            }
        }

        public abstract void RestoreDefaultSettings();

        public virtual void SetExternalSettingsValuesStore(
            ExternalSettingsValuesStoreSettings externalSettingsValuesStoreSettings)
        {
            this.ExternalSettingsValuesStore = externalSettingsValuesStoreSettings;
        }

        public virtual void NotifyTreeChanged()
        {
        }


        protected virtual void StoreChanged()
        {
        }


        /// <summary>
        /// Lets the caller give a sender other than this entry.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private string name;
        private bool isEnabled = true;
        private bool isVisible = true;
        private string label;
        [JsonIgnore] public abstract string TypeTitle { get; }
        [JsonIgnore] public abstract bool Shown { get; }

        public ExpressionValue IsEnabledFormula { get; } = "";

        public ExpressionValue LabelFormula { get; } = "";
        public ExpressionValue IsVisibleFormula { get; } = "";
        /// <summary>
        /// Each new instance gets a fresh GUID; on load the serialized Id replaces it through the
        /// private setter.
        /// </summary>
        private string id = Guid.NewGuid().ToString();

        [JsonIgnore] public virtual bool IsScope => false;

        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Serialized with the entry, and read back by the converter to choose the class.
        /// </summary>
        public string TypeName => GetType().Name;

        [JsonIgnore]
        public SettingsBuilder SettingsRoot
        {
            get => settingsRoot;
            set
            {
                if (Equals(settingsRoot, value))
                {
                    return;
                }

                // OnSettingsRootChanged runs before PropertyChanged, so groups pass the root to
                // their children first.
                settingsRoot = value;
                OnSettingsRootChanged();
                RaisePropertyChanged(nameof(SettingsRoot));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnSettingsRootChanged()
        {
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Newtonsoft.Json ShouldSerialize convention: the formula is written only when its
        /// expression is not blank.
        /// </summary>
        public bool ShouldSerializeIsEnabledFormula()
        {
            return !string.IsNullOrWhiteSpace(IsEnabledFormula.Expression);
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// IsVisible and IsEnabled default to true, so they are written only when false.
        /// </summary>
        public bool ShouldSerializeIsVisible()
        {
            return !IsVisible;
        }

        public bool ShouldSerializeIsEnabled()
        {
            return !IsEnabled;
        }

        public string Label
        {
            get => label;
            set
            {
                if (string.Equals(label, value))
                {
                    return;
                }

                label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        [JsonIgnore] public virtual bool HasLabel => true;

        /// <summary>
        /// Label is written only for entries that have a label; LabelFormula also needs a non-blank
        /// expression.
        /// </summary>
        public bool ShouldSerializeLabel()
        {
            return HasLabel;
        }

        public bool ShouldSerializeLabelFormula()
        {
            return HasLabel && !string.IsNullOrWhiteSpace(LabelFormula.Expression);
        }


        public bool ShouldSerializeIsVisibleFormula()
        {
            return !string.IsNullOrWhiteSpace(IsVisibleFormula.Expression);
        }

        [JsonIgnore] public virtual bool ShowUISection => true;

        public abstract object GetValue(string name);
        public abstract IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true);
        private ISettingContainer parent;
        private SettingsBuilder settingsRoot;

        [JsonIgnore]
        public ISettingContainer Parent
        {
            get => parent;
            set
            {
                if (Equals(parent, value))
                {
                    return;
                }

                parent = value;
                RaisePropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// A null exclusion set is treated as empty; excluded entries keep their current state.
        /// </summary>
        public virtual void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            toExclude = toExclude ?? new HashSet<ISettingEntry>();
            if (toExclude.Contains(this))
            {
                return;
            }

            if (settingsBuilder?.NCalcEngine != null)
            {
                // The current state, as 1 or 0, is passed as the default value; any result above 0
                // counts as true.
                IsEnabled = settingsBuilder.NCalcEngine.ParseValueOrDefault(IsEnabledFormula, IsEnabled ? 1 : 0) > 0;
                IsVisible = settingsBuilder.NCalcEngine.ParseValueOrDefault(IsVisibleFormula, IsVisible ? 1 : 0) > 0;
                // A blank label formula leaves the label alone, and a null result keeps the old
                // label.
                if (!string.IsNullOrWhiteSpace(LabelFormula.Expression))
                {
                    Label = settingsBuilder.NCalcEngine.ParseValueOrDefault(LabelFormula, Label)?.ToString() ?? Label;
                }
            }
        }

        public abstract void CopyValueFrom(SettingsBuilder settingsBuilder);

        /// <summary>
        /// JsonProperty lets deserialization use the private setter, so ids are kept across save
        /// and load.
        /// </summary>
        [JsonProperty]
        public string Id
        {
            get => id;
            private set
            {
                // Ordinal comparison: ids that differ only in case count as different.
                if (string.Equals(id, value, StringComparison.Ordinal))
                {
                    return;
                }

                id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Renews this id, and through ISettingCollection the ids of all descendants, so a
        /// duplicated subtree shares no ids with its source.
        /// </summary>
        public void RenewId()
        {
            Id = Guid.NewGuid().ToString();
            if (this is ISettingCollection c)
            {
                foreach (var setting in c.Settings)
                {
                    setting.RenewId();
                }
            }
        }
    }
}
