/*
 * Hidden setting whose value is recomputed from its formula on every Update and never copied from
 * another entry.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ComputedSetting : PropertyEntryBase<object>
    {
        public override bool Shown => false;

        public OutputPlugins.Dash.GLCDTemplating.ExpressionValue ValueFormula { get; } = "";

        public override void Update(SettingsBuilder settingsBuilder, HashSet<ISettingEntry> toExclude)
        {
            base.Update(settingsBuilder, toExclude);
            // Runs even when base.Update returned early for an excluded entry.
            CurrentValue = settingsBuilder.NCalcEngine.ParseValue(ValueFormula);
        }

        public override void CopyValueFrom(ISettingEntry sourceValue)
        {
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool ShowUISection => false;
    }
}
