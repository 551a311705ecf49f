/*
 * Shows a TimeSpan computed by a subclass's GetTime, formatted with TimeFormat, on each game data
 * update. UpdateData shows EmptyTimeText when no game is running, there is no data, or the time is
 * zero or negative. It shows "Format error" when getting or formatting the time throws. In design
 * or edit mode, a format change or an owner change instead renders a fixed sample time so the
 * format can be checked.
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

    /// <summary>
    /// Base for widgets showing a TimeSpan in TimeFormat. Zero, negative or missing times show
    /// EmptyTimeText.
    /// </summary>
    public abstract class TimeTextBase : TextItem, IBuiltIn
    {
        /// <summary>
        /// Escaped custom TimeSpan format; 86.56447 seconds renders as "01:26.564".
        /// </summary>
        private string timeFormat = @"mm\:ss\.fff";
        /// <summary>
        /// Shown when there is no positive time; changing it does not refresh the preview, which
        /// shows only the sample time.
        /// </summary>
        private string emptyTimeText = "--:--:---";
        public TimeTextBase()
            : base()
        {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        public override void SetDesignerDefaults()
        {
            base.TextMask = "";
        }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        [Category("Display"), ItemsSource(typeof(TimeSpanFormatItemsSource))]
        public string TimeFormat
        {
            get => this.timeFormat;
            set
            {
                if (string.Equals(this.timeFormat, value, StringComparison.Ordinal)) { return; }
                this.timeFormat = value;
                this.OnTimeFormatChanged();
                this.RaisePropertyChanged(nameof(this.TimeFormat));
            }
        }

        [Category("Display")]
        public string EmptyTimeText
        {
            get => this.emptyTimeText;
            set
            {
                if (string.Equals(this.emptyTimeText, value, StringComparison.Ordinal)) { return; }
                this.emptyTimeText = value;
                this.RaisePropertyChanged(nameof(this.EmptyTimeText));
            }
        }

        [JsonIgnore, Browsable(false)]
        public override string Text => base.Text;
        public abstract string Category { get; }

        public void OnTimeFormatChanged() => this.UpddatePreview();

        public override void OnOwnerChanged()
        {
            this.UpddatePreview();
        }
        private void UpddatePreview()
        {
            if (this.IsDesignMode || this.IsEditMode)
            {
                // Fixed sample of 86.56447 seconds lets the designer check a format; an invalid
                // format shows "Format Error".
                try { this.Text = TimeSpan.FromSeconds(86.56447).ToString(this.TimeFormat); } catch { this.Text = "Format Error"; }
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            // Every branch below overwrites this, so "0" never reaches the label.
            var newText = "0";
            // The try covers both GetTime calls and the formatting, so an exception from either
            // shows "Format error" instead of escaping the update.
            try
            {
                if (data.GameRunning && data.NewData != null)
                {
                    // GetTime is evaluated twice per update, so an override should return the same
                    // value for the same data.
                    if (this.GetTime(data.NewData).TotalSeconds > 0)
                    {
                        // A time of exactly zero goes to EmptyTimeText instead; 5.2 seconds with
                        // the default format gives "00:05.200".
                        newText = this.GetTime(data.NewData).ToString(this.TimeFormat);
                    }
                    else
                    {
                        newText = this.EmptyTimeText;
                    }
                }
                else { newText = this.EmptyTimeText; }
            }
            catch { newText = "Format error"; }
            // Assigned only when different, so an unchanged time raises no notification.
            if (this.Text != newText) { this.Text = newText; }

            // Runs after Text is set, so the base sees the new text.
            base.UpdateData(data, postAction);
        }

        /// <summary>
        /// Return zero or a negative span when there is no time; it is only called with non-null
        /// data.
        /// </summary>
        public abstract TimeSpan GetTime(StatusDataBase newdata);
    }
}
