/*
 * Turns a numeric reading into dashboard text. Subclasses supply the live value, a designer sample
 * value and an optional unit. The private Format step sets the decimal count and the forced sign,
 * then appends the unit. Live text, designer preview and default text all go through Format; only
 * the value differs: GetValue on game data, GetDesignerValue, or zero. The behavior claims only
 * the text and leaves background and text colour alone.
 */
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText {
    public abstract class DoubleBehavior : TextBehaviorBase<DoubleBehaviorSettings> {
        public abstract bool HasUnit();
        public abstract bool AllowDecimals();

        protected abstract string CurrentUnit();
        public abstract double GetDesignerValue();
        public abstract double GetValue(GameData data);


        public override bool ControlsBackgroundColor() {
            return false;
        }

        public override bool ControlsText() {
            return true;
        }

        public override bool ControlsTextColor() {
            return false;
        }

        /// <summary>
        /// Empty hook for fresh settings; the live delta behaviors override it to seed sign and
        /// decimal options.
        /// </summary>
        public override void DefaultSettingsCreated(DoubleBehaviorSettings settings) {
        }

        [JsonIgnore]
        public override Control EditControl => new DoubleBehaviorSettingsEditor {
            DataContext = Settings
        };

        public override string GetDefaultText() {
            return Format(0);
        }

        public override string GetDesignerText() {
            return Format(GetDesignerValue());
        }


        private string Format(double value) {
            // Decimals count only when the settings report that decimals are allowed; otherwise
            // zero is passed, whatever Decimals holds.
            var ret = FormatDouble(value, Settings.AllowDecimals ? Settings.Decimals : 0, Settings.AlwaysAddSign);

            // The unit is appended only when the user asked for it and the behavior has one, so
            // CurrentUnit is never called for unitless behaviors.
            if (Settings.AppendUnit && HasUnit()) {
                ret += CurrentUnit();
            }

            return ret;
        }

        public override string GetActiveText(GameData data) {
            return Format(GetValue(data));
        }
    }
}
