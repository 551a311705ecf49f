using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using TaltaZa;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// Root of a settings tree (dashboard, device or protocol settings). Only Settings is saved; the
    /// formula engine and the value store are given again after loading.
    /// </summary>
    public class SettingsBuilder : ISettingCollection
    {
        public SettingsBuilder()
        {
            Settings = new SettingsCollection(this) { SettingsRoot = this };
        }

        public SettingsBuilder(IFormulaEngine nCalcEngine) : this()
        {
            NCalcEngine = nCalcEngine;
        }

        public SettingsCollection Settings { get; }

        /// <summary>
        /// Evaluates the entries' formulas; without one, formulas leave the entries as they are.
        /// </summary>
        [JsonIgnore]
        public IFormulaEngine NCalcEngine { get; private set; }

        [JsonIgnore]
        public ExternalSettingsValuesStoreSettings ExternalSettingsValuesStore { get; private set; }

        [JsonIgnore]
        public string ChildSettingsPrefix => null;

        [JsonIgnore]
        public bool IsScope => false;

        [JsonIgnore]
        public ISettingContainer Parent => null;

        /// <summary>
        /// Raised when a user value changes (computed values excluded).
        /// </summary>
        public event EventHandler OnChanged;

        public void SetEngine(IFormulaEngine nCalcEngine)
        {
            NCalcEngine = nCalcEngine;
            DataUpdate();
        }

        /// <summary>
        /// Binds every entry to the store's current profile, loading the stored values.
        /// </summary>
        public void SetExternalStore(ExternalSettingsValuesStoreSettings store)
        {
            ExternalSettingsValuesStore = store;
            foreach (var setting in Settings)
            {
                setting.SetExternalSettingsValuesStore(store);
            }

            DataUpdate();
        }

        /// <summary>
        /// Reevaluates the formulas of every entry, skipping those in toExclude (the entry whose
        /// value just changed).
        /// </summary>
        public void DataUpdate(HashSet<ISettingEntry> toExclude = null)
        {
            foreach (var setting in Settings.ToList())
            {
                setting.Update(this, toExclude);
            }
        }

        public void RaiseOnChanged()
        {
            OnChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RestoreDefaultSettings()
        {
            foreach (var setting in Settings)
            {
                setting.RestoreDefaultSettings();
            }

            DataUpdate();
        }

        /// <summary>
        /// Every property of the tree under a "Settings." prefix, as formulas read them.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            foreach (var setting in Settings.ToList())
            {
                foreach (var property in setting.GetProperties(scoped))
                {
                    yield return new KeyValuePair<string, object>("Settings." + property.Key, property.Value);
                }
            }
        }

        public void Remove(ISettingEntry settingEntryBase)
        {
            Settings.Remove(settingEntryBase);
        }

        public void Duplicate(ISettingEntry settingEntryBase)
        {
            if (Settings.Contains(settingEntryBase))
            {
                var clone = settingEntryBase.JsonCloneSimple<ISettingEntry>();
                clone.RenewId();
                Settings.Insert(Settings.IndexOf(settingEntryBase) + 1, clone);
            }
        }

        /// <summary>
        /// The root is no scope, so scoped names find nothing here.
        /// </summary>
        public object GetScopeValue(string name)
        {
            return null;
        }

        public string GetScopeKey()
        {
            return null;
        }
    }
}
