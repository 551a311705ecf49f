/*
 * Base for behaviors that drive a text item's text, text color and background color. Each property
 * has its own flag. For every flagged property, Update uses either the default getters (inactive)
 * or the data-driven active getters, while SetDesignerDefaults fills the item with designer text
 * and default colors. The text and color getters throw unless overridden, so a subclass must
 * override the default and active pair for every property it flags. FormatDouble is a helper for
 * subclasses that build numeric text.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations
{
    public abstract class TextBehaviorBase<TSettings> : DashControlBehavior<ITextItem, TSettings>
        where TSettings : ISettingsBase, new()
    {
        public abstract bool ControlsText();
        public abstract bool ControlsTextColor();
        public abstract bool ControlsBackgroundColor();
        public abstract string GetDesignerText();

        /// <summary>
        /// Rounds to the requested decimals with Math.Round's default to-even rule and formats with
        /// that many fixed digits in the current culture; negative decimals are treated as 0.
        /// Example: 1.25 with 1 decimal rounds to 1.2, and with alwaysAddSign it becomes "+1.2".
        /// </summary>
        protected string FormatDouble(double value, int decimals, bool alwaysAddSign)
        {
            decimals = Math.Max(decimals, 0);
            value = Math.Round(value, decimals);
            string val = null;
            if (decimals == 0)
            {
                val = value.ToString("0");
            }
            else
            {
                // Decimals 3 gives the pattern "0.000", so trailing zeros are kept (2.5 becomes
                // "2.500").
                val = value.ToString("0." + new string('0', decimals));
            }
            // Zero counts as non-negative, so 0 with the sign flag becomes "+0"; negatives already
            // carry their own minus sign.
            if (alwaysAddSign && Math.Round(value, decimals) >= 0.0)
            {
                val = "+" + val;
            }
            return val;
        }

        public override void SetDesignerDefaults()
        {
            if (ControlsText())
            {
                TargetItem.SetText(GetDesignerText());
            }
            if (ControlsTextColor())
            {
                TargetItem.SetTextColor(GetDefaultTextColor());
            }
            if (ControlsBackgroundColor())
            {
                TargetItem.SetBackgroundColor(GetDefaultBackgroundColor());
            }
        }

        /// <summary>
        /// True only while a game is running and a new data snapshot is present.
        /// </summary>
        public virtual bool IsActive(GameData data)
        {
            return data.GameRunning && data.NewData is not null;
        }

        public override void Update(GameData data)
        {
            if (!IsActive(data))
            {
                if (ControlsText())
                {
                    TargetItem.SetText(GetDefaultText());
                }
                if (ControlsTextColor())
                {
                    TargetItem.SetTextColor(GetDefaultTextColor());
                }
                if (ControlsBackgroundColor())
                {
                    TargetItem.SetBackgroundColor(GetDefaultBackgroundColor());
                }
            }
            else
            {
                if (ControlsText())
                {
                    TargetItem.SetText(GetActiveText(data));
                }
                if (ControlsTextColor())
                {
                    TargetItem.SetTextColor(GetActiveTextColor(data));
                }
                if (ControlsBackgroundColor())
                {
                    TargetItem.SetBackgroundColor(GetActiveBackgroundColor(data));
                }
            }
        }

        /// <summary>
        /// Lazily yields names that match the three setters, rechecking each flag on every
        /// enumeration.
        /// </summary>
        public override IEnumerable<string> GetControlledProperties()
        {
            if (ControlsText())
            {
                yield return "Text";
            }
            if (ControlsTextColor())
            {
                yield return "TextColor";
            }
            if (ControlsBackgroundColor())
            {
                yield return "BackgroundColor";
            }
        }

        public virtual string GetDefaultText() => throw new NotImplementedException();
        public virtual string GetActiveText(GameData data) => throw new NotImplementedException();
        public virtual System.Windows.Media.Color GetDefaultBackgroundColor() => throw new NotImplementedException();
        public virtual System.Windows.Media.Color GetActiveBackgroundColor(GameData data) => throw new NotImplementedException();
        public virtual System.Windows.Media.Color GetDefaultTextColor() => throw new NotImplementedException();
        public virtual System.Windows.Media.Color GetActiveTextColor(GameData data) => throw new NotImplementedException();
    }
}
