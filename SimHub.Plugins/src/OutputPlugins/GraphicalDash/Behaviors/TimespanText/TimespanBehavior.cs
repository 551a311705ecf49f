/*
 * Abstract text behavior that renders a nullable TimeSpan as the control's text through the
 * inherited Format method. Subclasses supply the designer preview value, the live value from
 * GameData, a default time format and a default sign setting. DefaultSettingsCreated copies those
 * defaults into newly created settings, falling back to ShortTime and false when a subclass
 * returns null. The behavior reports that it controls only the text, not the background or text
 * colour.
 */
using System;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public abstract partial class TimespanBehavior : TextBehaviorBase<TimespanBehaviorBehaviorSettings>
    {
        public abstract TimeSpan? GetDesignerValue();
        public abstract TimeFormat? GetDefaultTimeFormat();
        public abstract bool? GetDefaultAlwaysAppendSign();
        public abstract TimeSpan? GetValue(GameData data);

        public override bool ControlsBackgroundColor()
        {
            return false;
        }

        public override bool ControlsText()
        {
            return true;
        }

        public override bool ControlsTextColor()
        {
            return false;
        }

        /// <summary>
        /// Exposed through the settings' IsSectorBehavior, so only sector subclasses need to
        /// override this.
        /// </summary>
        public virtual bool IsSectorBehavior()
        {
            return false;
        }

        public override void DefaultSettingsCreated(TimespanBehaviorBehaviorSettings settings)
        {
            settings.TimeFormat = GetDefaultTimeFormat() ?? TimeFormat.ShortTime;
            settings.AlwaysAppendSign = GetDefaultAlwaysAppendSign() ?? false;
        }

        [JsonIgnore]
        public override Control EditControl => new TimespanBehaviorSettingsEditor {DataContext = Settings};

        public override string GetDefaultText()
        {
            // With no game data, the text is formatted zero.
            return Format(TimeSpan.Zero);
        }

        public override string GetDesignerText()
        {
            return Format(GetDesignerValue());
        }

        public override string GetActiveText(GameData data)
        {
            return Format(GetValue(data));
        }
    }
}
