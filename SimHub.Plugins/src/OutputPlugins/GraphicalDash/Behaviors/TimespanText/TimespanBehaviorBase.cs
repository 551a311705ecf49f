/*
 * Base for timespan behaviors whose name, category, designer value and defaults are fixed by
 * constructor arguments. The longer constructor also takes a delegate that GetValue calls for the
 * live value. The shorter one leaves that delegate null, so subclasses built with it, such as the
 * sector-time behaviors, override GetValue themselves.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public abstract class TimespanBehaviorBase : TimespanBehavior
    {
        private readonly bool? defaultAlwaysAppendSign;

        /// <summary>
        /// Chains to the other constructor for the shared fields and then stores the provider.
        /// </summary>
        public TimespanBehaviorBase(string category, string name, TimeSpan? defaultValue, Func<GameData,TimeSpan?> valueProvider, TimeFormat? defaultTimeFormat, bool? defaultAlwaysAppendSign = default) : this(category, name, defaultValue, defaultTimeFormat, defaultAlwaysAppendSign)
        {
            ValueProvider = valueProvider;
        }

        public TimespanBehaviorBase(string category, string name, TimeSpan? designerValue, TimeFormat? defaultTimeFormat, bool? defaultAlwaysAppendSign = default)
        {
            Category = category;
            Name = name;
            DesignerValue = designerValue;
            DefaultTimeFormat = defaultTimeFormat;
            // Null here makes DefaultSettingsCreated fall back to false.
            this.defaultAlwaysAppendSign = defaultAlwaysAppendSign;
        }

        public override bool? GetDefaultAlwaysAppendSign()
        {
            return this.defaultAlwaysAppendSign;
        }

        public override TimeFormat? GetDefaultTimeFormat()
        {
            return DefaultTimeFormat;
        }

        private string Name { get; }
        private string Category { get; }
        private TimeSpan? DesignerValue { get; }
        private Func<GameData,TimeSpan?> ValueProvider { get; }
        private TimeFormat? DefaultTimeFormat { get; }

        public override string GetBehaviorName()
        {
            return Name;
        }

        public override string GetBehaviorCategory()
        {
            return Category;
        }

        public override TimeSpan? GetDesignerValue()
        {
            return DesignerValue;
        }

        public override TimeSpan? GetValue(GameData data)
        {
            // ValueProvider is null when the shorter constructor was used, so this body applies
            // only to instances built with a delegate.
            return ValueProvider(data);
        }
    }
}
