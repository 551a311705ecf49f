/*
 * Adds an outline to text: stroke colour, stroke thickness and fill colour, each notifying only on
 * change. StrokeColor and FillColor are stored in JSON and sent in web updates under the names
 * StrokeColorEx and FillColorEx. TextColor is overridden to hide it from the property grid and to
 * keep it in this class's own field rather than the base class's.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    public class OutlinedTextItem : TextItem {
        [Browsable(false)]
        public override string ComponentTypeName => "Outlined Text";

        /// <summary>
        /// The JSON and web update names differ from the property name, so saved layouts and web
        /// clients must use StrokeColorEx.
        /// </summary>
        [Category("Text")]
        [JsonProperty("StrokeColorEx")]
        [WebUpdateName("StrokeColorEx")]
        public System.Windows.Media.Color StrokeColor {
            get { return _strokeColor; }
            set {
                if (System.Windows.Media.Color.Equals(_strokeColor, value))
                    return;
                _strokeColor = value;
                OnPropertyChanged(nameof(StrokeColor));
            }
        }
        [Category("Text")]
        public double StrokeThickness {
            get { return _strokethickness; }
            set {
                if (_strokethickness == value) {
                    return;
                }

                _strokethickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        [Category("Text")]
        [JsonProperty("FillColorEx")]
        [WebUpdateName("FillColorEx")]
        public System.Windows.Media.Color FillColor {
            get { return _fillColor; }
            set {
                if (System.Windows.Media.Color.Equals(_fillColor, value))
                    return;
                _fillColor = value;
                OnPropertyChanged(nameof(FillColor));
            }
        }


        /// <summary>
        /// Hidden from the property grid and kept in its own backing field, so the base TextColor
        /// storage is not used.
        /// </summary>
        [Browsable(false)]
        [Category("Text")]
        public override System.Windows.Media.Color TextColor {
            get { return _textColor; }
            set {
                if (System.Windows.Media.Color.Equals(_textColor, value))
                    return;
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        /// <summary>
        /// The defaults give white text with a white outline 3 units thick and a black fill.
        /// </summary>
        System.Windows.Media.Color _strokeColor = System.Windows.Media.Colors.White;
        double _strokethickness = 3;
        System.Windows.Media.Color _fillColor = System.Windows.Media.Colors.Black;
        System.Windows.Media.Color _textColor = System.Windows.Media.Colors.White;
    }
}
