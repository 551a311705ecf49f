/*
 * Builds a label from the string that a subclass's GetValue returns, placing TextBeforeValue and
 * TextAfterValue around it. UpdateData calls GetValue only while a game is running with data, or
 * on every update when GameDependant is false. It falls back to NoDataText when that check fails
 * or GetValue returns null. In design or edit mode, the setters of DesignerText and the two
 * surrounding texts, and a change of owner, rebuild a preview from DesignerText instead of game
 * data.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using GameReaderCommon;
    using Newtonsoft.Json;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Base for widgets that show a string value wrapped in before and after text, with NoDataText
    /// when no value is produced.
    /// </summary>
    public abstract class StringTextBase : TextItem, IBuiltIn
    {
        /// <summary>
        /// Has no initializer, so it starts null; UpdateData turns that into an empty label.
        /// </summary>
        private string noDataText;
        private string textBeforeValue;
        private string textAfterValue;

        /// <summary>
        /// When true, GetValue is skipped unless a game is running with data. JsonIgnore keeps it
        /// out of saved layouts, so a subclass sets it in code.
        /// </summary>
        [JsonIgnore]
        public bool GameDependant = true;
        /// <summary>
        /// Sample string placed between the surrounding texts in the preview; game updates never
        /// read it.
        /// </summary>
        private string designerText = "";

        public StringTextBase() : base()
        {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Only clears TextMask; the alignment comes from the constructor.
        /// </summary>
        public override void SetDesignerDefaults()
        {
            base.TextMask = "";
        }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        [Category("Display")]
        public virtual string DesignerText
        {
            get => this.designerText;
            set
            {
                if (string.Equals(this.designerText, value, StringComparison.Ordinal)) { return; }
                this.designerText = value;
                this.OnDesignerTextChanged();
                this.RaisePropertyChanged(nameof(this.DesignerText));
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
                this.OnTextAfterValueChanged();
                this.RaisePropertyChanged(nameof(this.TextAfterValue));
            }
        }

        /// <summary>
        /// Hidden from the property grid and left out of saved layouts because UpdateData or the
        /// preview computes it.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public override string Text => base.Text;

        [Browsable(false)]
        public abstract string Category { get; }

        public override void OnOwnerChanged()
        {
            this.UpddatePreview();
        }
        public void OnDesignerTextChanged() => this.UpddatePreview();
        public void OnTextBeforeValueChanged() => this.UpddatePreview();
        public void OnTextAfterValueChanged() => this.UpddatePreview();

        private void UpddatePreview()
        {
            if (this.IsDesignMode || this.IsEditMode)
            {
                // Preview joins the before text, DesignerText and after text; it runs only while
                // designing or editing.
                try { this.Text = this.TextBeforeValue + this.DesignerText + this.TextAfterValue; } catch { this.Text = "Format Error"; }
            }
        }

        /// <summary>
        /// A null NoDataText becomes an empty string, so the label is cleared rather than left
        /// null.
        /// </summary>
        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            var newText = this.NoDataText ?? "";
            // Widgets that do not depend on the game get GetValue called even when NewData is
            // null.
            if ((data.GameRunning && data.NewData != null) || !this.GameDependant)
            {
                // With TextBeforeValue "Gear ", a result of "3" and a null TextAfterValue, the
                // label becomes "Gear 3", since C# concatenation treats null as empty.
                var valText = this.GetValue(data.NewData);
                // A null result from GetValue keeps the no-data text.
                if (valText != null)
                {
                    newText = this.TextBeforeValue + valText + this.TextAfterValue;
                }
            }
            // Assigned only when the string differs, so repeated identical values raise no change
            // notification; base.UpdateData then runs with the current text.
            if (this.Text != newText) { this.Text = newText; }
            base.UpdateData(data, postAction);
        }

        /// <summary>
        /// Returns null when there is no value. It must handle a null argument when GameDependant
        /// is false.
        /// </summary>
        public abstract string GetValue(StatusDataBase newdata);
    }
}
