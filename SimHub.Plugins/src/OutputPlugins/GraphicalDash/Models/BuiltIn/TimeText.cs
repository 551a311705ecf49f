/*
 * Shows the computer's local clock as text, using a date-time format picked from a list (default
 * 'HH:mm'). Both the designer preview and the live value read DateTime.Now, so the status data
 * passed to GetValue plays no part in the result.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    using GameReaderCommon;
    using System;
    using System.ComponentModel;
    using Newtonsoft.Json;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;

    public class TimeText : StringTextBase
    {
        private string format = "HH:mm";
        public TimeText()
            : base()
        {
            // Marks the item as not game dependent.
            this.GameDependant = false;
        }

        [JsonIgnore, Browsable(false)]
        public override string DesignerText => DateTime.Now.ToString(this.Format);

        [Browsable(false), JsonIgnore]
        public override string Category => "System";

        /// <summary>
        /// E.g. with 'HH:mm' at half past two in the afternoon this gives '14:30'.
        /// </summary>
        public override string GetValue(StatusDataBase newdata) => DateTime.Now.ToString(this.Format);

        [Category("Display"), ItemsSource(typeof(DateTimeFormatItemsSource))]
        public string Format
        {
            get => this.format;
            set
            {
                if (string.Equals(this.format, value, StringComparison.Ordinal)) { return; }
                this.format = value;
                // DesignerText is computed from Format, so its change is raised too, which
                // refreshes the preview.
                this.RaisePropertyChanged(nameof(this.DesignerText));
                this.RaisePropertyChanged(nameof(this.Format));
            }
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Computer time";
    }
}
