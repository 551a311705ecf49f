/*
 * Models a dashboard linear gauge whose orientation and alignment settings feed derived,
 * view-bound values. Setting GaugeOrientation raises change notifications for ProcessLength,
 * IsVertical and Icon, then calls OnGaugeOrientationChanged, which swaps Width and Height in edit
 * mode and resets PAW and Percent. GaugeAlignment is turned into separate WPF vertical and
 * horizontal alignments by two read-only properties, whose notifications are raised before the
 * alignment's own. ProcessLength chooses Width or Height from the orientation.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ItemSources = SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_lineargauge.png")]
    public class LinearGaugeItem : LinearGaugeItemBase {
        public LinearGaugeItem() {
            // New gauges start with a blue background before any designer defaults are applied.
            BackgroundColor = Colors.Blue;
        }
        [JsonIgnore]
        [Browsable(false)]
        public override string Icon {
            get {
                // Vertical gauges get their own icon; every other orientation falls back to the
                // base icon.
                if (IsVertical) {
                    return "/SimHub.Plugins;component/Resources/comp_lineargauge_v.png";
                }
                return base.Icon;
            }
        }

        [Browsable(false)]
        public bool IsLinearGauge { get { return true; } }

        /// <summary>
        /// Length along which the gauge runs: a Horizontal gauge of 400 by 20 gives 400, and any
        /// non-horizontal orientation gives Height instead.
        /// </summary>
        protected override double ProcessLength { get {
                return this.GaugeOrientation == GaugeOrientation.Horizontal
                    ? Width
                    : Height;
            } }


        /// <summary>
        /// Designer defaults make a wide, thin bar of 400 by 20 showing a value of 20.
        /// </summary>
        public override void SetDesignerDefaults() {
            Width = 400;
            Height = 20;
            Value = 20;
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool IsVertical {
            get { return this.GaugeOrientation == GaugeOrientation.Vertical; }
        }

        [NoBinding]
        [Category("Linear Gauge")]
        public GaugeOrientation GaugeOrientation {
            get { return _GaugeOrientation; }
            set {
                // Without this guard, re-assigning the same orientation would still swap Width and
                // Height in edit mode.
                if (_GaugeOrientation == value) {
                    return;
                }

                _GaugeOrientation = value;
                // Dependent properties are notified first, then dimensions are swapped, and
                // GaugeOrientation itself is notified last.
                OnPropertyChanged(nameof(ProcessLength));
                OnPropertyChanged(nameof(IsVertical));
                OnPropertyChanged(nameof(Icon));
                this.OnGaugeOrientationChanged();
                OnPropertyChanged(nameof(GaugeOrientation));
            }
        }

        public void OnGaugeOrientationChanged() {
            // A null Owner or Editor counts as not in edit mode; in edit mode a 400 by 20 gauge
            // becomes 20 by 400.
            if (Owner?.Editor?.IsEditMode == true) {
                double previousWidth = Width;
                Width = Height;
                Height = previousWidth;
            }
            // PAW and Percent are set to -1 whether or not edit mode is on.
            PAW = -1; Percent = -1;
        }

        [ItemsSource(typeof(ItemSources.GaugeAlignmentItemsSource))]
        [Category("Linear Gauge")]
        public GaugeAlignment GaugeAlignment {
            get { return _GaugeAlignment; }
            set {
                if (_GaugeAlignment == value) {
                    return;
                }

                _GaugeAlignment = value;
                // Both derived alignments change together, so both are notified before the
                // alignment itself.
                OnPropertyChanged(nameof(VerticalGaugeAlignment));
                OnPropertyChanged(nameof(HorizontalGaugeAlignment));
                OnPropertyChanged(nameof(GaugeAlignment));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public VerticalAlignment VerticalGaugeAlignment {
            get {
                // LeftOrBottom maps to Bottom and Center to Center; any other value maps to Top.
                switch (this.GaugeAlignment) {
                    case GaugeAlignment.LeftOrBottom:
                        return VerticalAlignment.Bottom;
                    case GaugeAlignment.Center:
                        return VerticalAlignment.Center;
                    default:
                        return VerticalAlignment.Top;
                }
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public HorizontalAlignment HorizontalGaugeAlignment {
            get {
                // LeftOrBottom maps to Left and Center to Center; any other value maps to Right.
                switch (this.GaugeAlignment) {
                    case GaugeAlignment.LeftOrBottom:
                        return HorizontalAlignment.Left;
                    case GaugeAlignment.Center:
                        return HorizontalAlignment.Center;
                    default:
                        return HorizontalAlignment.Right;
                }
            }
        }

        public override string ComponentTypeName => "Linear gauge";

        /// <summary>
        /// Both backing fields start at their enum's default value.
        /// </summary>
        GaugeOrientation _GaugeOrientation;
        GaugeAlignment _GaugeAlignment;
    }
}
