/*
 * Shows a time span as short text for a dash item, with the category and the time supplied by
 * subclasses through GetTime. On each UpdateData the time is formatted to three decimals, replaced
 * by EmptyTimeText when null, or by an error string when fetching or formatting throws. In design
 * or edit mode, owner and format changes show a fixed formatted duration as a preview.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base
{
    public abstract class ShortTimeTextBase : TextItem, IBuiltIn
    {
        private string emptyTimeText = "-.---";

        public ShortTimeTextBase()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Center;
        }

        [Browsable(false)]
        public abstract string Category { get; }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        public string EmptyTimeText
        {
            get => emptyTimeText;
            set
            {
                // Ordinal comparison means an identical value returns early and raises no property
                // change.
                if (string.Equals(emptyTimeText, value, StringComparison.Ordinal))
                    return;

                emptyTimeText = value;
                RaisePropertyChanged(() => EmptyTimeText);
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        public override string Text => base.Text;

        public void OnTimeFormatChanged()
        {
            UpddatePreview();
        }

        public override void OnOwnerChanged()
        {
            UpddatePreview();
        }

        private void UpddatePreview()
        {
            // Outside design and edit mode this returns at once, so preview text never replaces
            // live text set by UpdateData.
            if (!IsDesignMode && !IsEditMode) return;
            try
            {
                Text = TimeSpan.FromSeconds(86.56447).ToShortTime(3, false, false);
            }
            catch
            {
                Text = "Format Error";
            }
        }

        public abstract TimeSpan? GetTime(StatusDataBase newdata);

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            var newText = "0";
            try
            {
                // An exception from GetTime or from formatting is caught below and shows "Format
                // error".
                var bestLap = GetTime(data.NewData);
                if (bestLap.HasValue)
                    newText = bestLap.Value.ToShortTime(3, false, false);
                else
                    newText = EmptyTimeText;
            }
            catch
            {
                newText = "Format error";
            }
            // Text is written only when it differs, so an unchanged time leaves it untouched.
            if (Text != newText)
                Text = newText;

            // The base update runs after Text holds the new value.
            base.UpdateData(data, postAction);
        }

        public override void SetDesignerDefaults()
        {
            TextMask = "";
        }
    }
}
