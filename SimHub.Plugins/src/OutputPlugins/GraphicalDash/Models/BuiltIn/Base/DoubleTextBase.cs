/*
 * Shows one numeric telemetry value as dashboard text. Each subclass supplies the number through
 * GetValue. UpdateData formats it with Format, puts it between TextBeforeValue and TextAfterValue,
 * and stores the result in Text. It falls back to NoDataText when no game is running, no data
 * arrived, the value is null or formatting failed. In design or edit mode, a change of owner,
 * format, prefix or sign option instead redraws a preview built from zero.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    public abstract class DoubleTextBase : TextItem, IBuiltIn
    {
        private string format = "0.00";
        /// <summary>
        /// Set by a FormatException so later updates skip formatting and show NoDataText;
        /// OnFormatChanged clears it.
        /// </summary>
        private bool invalidFormat;
        private string noDataText = "0.00";
        private string textBeforeValue;
        private string textAfterValue;
        /// <summary>
        /// When set, a '+' is put before non-negative values in both the live text and the preview.
        /// </summary>
        protected bool AlwaysAppendSign;

        /// <summary>
        /// When false, UpdateData calls GetValue even with no running game or no new data.
        /// </summary>
        [JsonIgnore]
        public bool GameDependant = true;

        /// <summary>
        /// Number of data updates between two refreshes of the text (0: every update), for values
        /// that change slowly.
        /// </summary>
        [JsonIgnore]
        protected int RenderingSkip;
        /// <summary>
        /// Counts update calls while RenderingSkip is positive; the count modulo RenderingSkip + 1
        /// decides which calls refresh the text.
        /// </summary>
        private int skippedUpdates;

        public DoubleTextBase() : base()
        {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        [Browsable(false)]
        public abstract string Category { get; }

        public override void OnOwnerChanged() => this.UpddatePreview();
        public void OnTextBeforeValueChanged() => this.UpddatePreview();
        public void OnAlwaysAppendSignChanged() => this.UpddatePreview();

        public void OnFormatChanged()
        {
            this.invalidFormat = false;
            this.UpddatePreview();
        }

        private void UpddatePreview()
        {
            if (this.IsDesignMode || this.IsEditMode)
            {
                // The preview formats 0, e.g. TextBeforeValue 'Gear ', sign on and Format '0.00'
                // give 'Gear +0.00'; any exception shows 'Format Error'.
                try { this.Text = this.TextBeforeValue + (this.AlwaysAppendSign ? "+" : "") + (0).ToString(this.Format) + this.TextAfterValue; } catch { this.Text = "Format Error"; }
            }
        }

        /// <summary>
        /// Text is derived from the value and settings, so it is neither saved to JSON nor shown in
        /// the property grid.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public override string Text => base.Text;


        public override void SetDesignerDefaults()
        {
            base.TextMask = "";
        }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        [Category("Display"), ItemsSource(typeof(DoubleFormatItemsSource))]
        public virtual string Format
        {
            get => this.format;
            set
            {
                // An identical value returns early, so it neither resets invalidFormat nor raises
                // change events.
                if (string.Equals(this.format, value, StringComparison.Ordinal)) { return; }
                this.format = value;
                this.OnFormatChanged();
                this.RaisePropertyChanged(nameof(this.Format));
            }
        }
        [Category("Display")]
        public virtual string NoDataText
        {
            get => this.noDataText;
            set
            {
                if (string.Equals(this.noDataText, value, StringComparison.Ordinal)) { return; }
                this.noDataText = value;
                this.RaisePropertyChanged(nameof(this.NoDataText));
            }
        }


        [Category("Display")]
        public string TextBeforeValue
        {
            get => textBeforeValue;
            set
            {
                if (string.Equals(this.textBeforeValue, value, StringComparison.Ordinal)) { return; }
                this.textBeforeValue = value;
                this.OnTextBeforeValueChanged();
                this.RaisePropertyChanged(nameof(this.TextBeforeValue));
            }
        }

        [Category("Display")]
        public string TextAfterValue
        {
            get => textAfterValue;
            set
            {
                if (string.Equals(this.textAfterValue, value, StringComparison.Ordinal)) { return; }
                this.textAfterValue = value;
                this.RaisePropertyChanged(nameof(this.TextAfterValue));
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            // With RenderingSkip 2, counts 0, 3, 6 refresh the text, while counts 1, 2, 4 and 5
            // only pass through to the base update and keep the previous Text.
            if (this.RenderingSkip > 0 && this.skippedUpdates++ % (this.RenderingSkip + 1) != 0)
            {
                base.UpdateData(data, postAction);
                return;
            }

            var newText = this.NoDataText;
            // This reads as !GameDependant || (GameRunning && NewData != null), so an item not
            // tied to a game calls GetValue even when NewData is null.
            if (!this.GameDependant || data.GameRunning && data.NewData != null)
            {
                if (!this.invalidFormat)
                {
                    try
                    {
                        var val = this.GetValue(ref data.NewData);
                        // A null result keeps NoDataText.
                        if (val != null)
                        {
                            var valText = val.Value.ToString(this.Format);
                            // Adds '+' to values >= 0 unless the text already starts with '+',
                            // e.g. 3.5 with '0.0' becomes '+3.5'.
                            if (this.AlwaysAppendSign) { if (!valText.StartsWith("+") || valText.StartsWith("-")) { if (val >= 0) { valText = "+" + valText; } } }
                            newText = this.TextBeforeValue + valText + this.TextAfterValue;
                        }
                    }
                    catch (FormatException e)
                    {
                        // Latching the bad format logs it once instead of on every update, until
                        // Format changes.
                        this.invalidFormat = true;
                        Logging.Current.Error("Invalid format " + this.Format + " " + e.ToString());
                    }
                    catch (Exception e)
                    {
                        // Other errors are logged on each update and leave NoDataText shown for
                        // that update.
                        Logging.Current.Error(e.ToString());
                    }
                }
            }

            // Assigns only on change, so an unchanged value does not rewrite Text.
            if (this.Text != newText) { this.Text = newText; }
            base.UpdateData(data, postAction);
        }

        /// <summary>
        /// Returns the value to display from the latest status data, or null to show NoDataText.
        /// </summary>
        public abstract double? GetValue(ref StatusDataBase newdata);

    }
}
