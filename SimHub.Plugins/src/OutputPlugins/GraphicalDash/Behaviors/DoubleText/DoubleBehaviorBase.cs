/*
 * Fills in every abstract member of DoubleBehavior from values passed to one constructor, so a
 * concrete behavior is just a constructor call. Name, category and designer sample are stored as
 * given. The value and unit are delegates that run on each request, so they read current data
 * every time. A null unit delegate means no unit: HasUnit reports false, and Format then never
 * calls CurrentUnit.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText {
    public abstract class DoubleBehaviorBase : DoubleBehavior {
        private readonly bool allowDecimals;

        public override bool AllowDecimals() {
            return allowDecimals;
        }

        public DoubleBehaviorBase(string category, string name, double designerValue, Func<GameData, double> valueProvider,
            Func<string> unitProvider = null, bool allowDecimals = true) {
            Category = category;
            Name = name;
            DesignerValue = designerValue;
            ValueProvider = valueProvider;
            UnitProvider = unitProvider;
            // Defaults to true; passing false makes AllowDecimals report false, as the heart rate
            // behavior does.
            this.allowDecimals = allowDecimals;
        }

        public override bool HasUnit() {
            return UnitProvider != null;
        }

        protected override string CurrentUnit() {
            return UnitProvider();
        }

        private string Name { get; }

        private string Category { get; }

        private double DesignerValue { get; }

        private Func<GameData, double> ValueProvider { get; }

        private Func<string> UnitProvider { get; }


        public override string GetBehaviorName() {
            return Name;
        }

        public override string GetBehaviorCategory() {
            return Category;
        }

        public override double GetDesignerValue() {
            return DesignerValue;
        }

        public override double GetValue(GameData data) {
            return ValueProvider(data);
        }
    }
}
