/*
 * Deprecated vertical variant of the linear gauge that supplies the item's height as the process
 * length and adds a GaugeAlignment property defaulting to Bottom. Construction sets a blue
 * background, and the designer defaults make a tall 20 by 400 item showing a value of 20.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [System.Obsolete]
    public class VerticalLinearGaugeItem : LinearGaugeItemBase
    {
        [JsonIgnore]
        [Browsable(false)]
        public override bool ShowRefreshWarn => false;

        private VerticalAlignment gaugeAlignment = VerticalAlignment.Bottom;

        public VerticalLinearGaugeItem() : base()
        {
            this.BackgroundColor = Colors.Blue;
        }

        public override void SetDesignerDefaults()
        {
            Width = 20;
            Height = 400;
            Value = 20;
        }

        /// <summary>
        /// Height, not Width, is what the base class receives as the length to work with.
        /// </summary>
        protected override double ProcessLength => this.Height;

        [ItemsSource(typeof(VerticalAlignmentItemsSource))]
        [Category("Linear Gauge")]
        public VerticalAlignment GaugeAlignment { get => this.gaugeAlignment; set
            {
                // An unchanged alignment raises no notification.
                if (this.gaugeAlignment == value)
                    return;
                this.gaugeAlignment = value;
                this.OnPropertyChanged(nameof(GaugeAlignment));
            }
        }

        public override string ComponentTypeName => "Vertical Linear gauge";
    }
}
