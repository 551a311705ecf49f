/*
 * A read-only setting whose value is recomputed from an NCalc formula on each Update, rather than
 * edited, copied or reset. The constructor scopes ValueFormula to this entry. Update then
 * evaluates the formula through the builder's NCalc engine. DisplayValue controls whether the
 * entry and its UI section are shown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using NCalc;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ComputedSetting : PropertyEntryBase<object>
    {
        public ExpressionValue ValueFormula { get; } = "";

        public ComputedSetting()
        {
            // Sets this entry as the formula's SettingScope before any Update can evaluate it.
            ValueFormula.SettingScope = this;
        }

        [JsonIgnore] public override string TypeTitle => "Computed";

        [JsonIgnore] public override bool Shown => DisplayValue;

        private bool _displayValue;
        
        public bool DisplayValue
        {
            get => _displayValue;
            set
            {
                if (_displayValue == value)
                {
                    return;
                }
                _displayValue = value;
                // Shown and ShowUISection both return DisplayValue, so notifications are raised
                // for them as well; otherwise bindings to them would stay stale.
                OnPropertyChanged(new PropertyChangedEventArgs("Shown"));
                OnPropertyChanged(new PropertyChangedEventArgs("ShowUISection"));
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayValue"));
            }
        }
        
        public override void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            base.Update(settingsBuilder, toExclude);
            // Runs after the base update. If the builder or its engine is null, CurrentValue
            // becomes null.
            CurrentValue = settingsBuilder?.NCalcEngine?.ParseValue(ValueFormula);
        }

        protected override bool IsComputedValue => true;

        /// <summary>
        /// Overridden only to add JsonIgnore, so the computed result is not saved.
        /// </summary>
        [JsonIgnore]
        public override object CurrentValue => base.CurrentValue;
        
        /// <summary>
        /// Left empty because the value comes only from the formula, so there is nothing to copy or
        /// restore.
        /// </summary>
        public override void CopyValueFrom(SettingsBuilder settingsBuilder)
        {

        }

        public override void RestoreDefaultSettings()
        {
        }

        [JsonIgnore]
        public override bool ShowUISection => DisplayValue;
    }
}
