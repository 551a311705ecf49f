/*
 * Holds a Stream Deck button's configuration: an identity, states with labels and expressions, and
 * a background that renders itself as an image. StreamDeckButtonSetting and
 * StreamDeckButtonBackground raise PropertyChanged only when a setter receives a different value.
 * The background caches its rendered bytes and drops them whenever the color changes, so GetBytes
 * renders at most once per color.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using TaltaZa.Extensions;
using SimHub.Plugins.StreamDeckButtons.Models;

namespace SimHub.Plugins.StreamDeckButtons
{
    public partial class StreamDeckButtonSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets its own Guid, and the public setter lets a loaded value replace
        /// it.
        /// </summary>
        private Guid uid = Guid.NewGuid();
        private ObservableCollection<StreamDeckButtonConditionalState> secondaryStates;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Uid
        {
            get => uid;
            set
            {
                if (uid == value)
                {
                    return;
                }
                uid = value;
                OnPropertyChanged(nameof(Uid));
            }
        }

        /// <summary>
        /// Derived from the first entry of States and left out of JSON; First throws
        /// InvalidOperationException when States is empty, so a setting needs at least one state
        /// before this is read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public StreamDeckButtonState DefaultState => States.First();

        public ObservableCollection<StreamDeckButtonConditionalState> SecondaryStates
        {
            get => secondaryStates;
            set
            {
                // Equals compares the collection references here, so assigning the same instance
                // raises nothing; edits inside the collection come through its own
                // CollectionChanged, not this property.
                if (Equals(secondaryStates, value))
                {
                    return;
                }
                secondaryStates = value;
                OnPropertyChanged(nameof(SecondaryStates));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class StreamDeckButtonState
    {
        public string StaticLabel { get; set; }
        
        public LabelMode LabelMode { get; set;}

        public ExpressionValue TextExpression { get; set; } = "";

        /// <summary>
        /// Get-only, so each state keeps one background object for its whole life and callers
        /// change its properties instead of replacing it.
        /// </summary>
        public StreamDeckButtonBackground StreamDeckButtonBackground { get; } = new StreamDeckButtonBackground();
    }

    public class StreamDeckButtonBackground : INotifyPropertyChanged
    {
        private Color backgroundColor = Colors.Black;
        private byte[] bytes;
        private bool isEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The rendered image does not depend on IsEnabled, so changing it leaves the cached bytes
        /// in place.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public Color BackgroundColor { 
            get => backgroundColor; 
            set
            {
                if (Color.Equals(backgroundColor, value))
                {
                    return;
                }
                backgroundColor = value;
                // The cache is dropped before notifying, so a listener that calls GetBytes in
                // response already gets the new color.
                OnBackgroundColorChanged();
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        private void OnBackgroundColorChanged()
        {
            bytes = null;
        }

        public byte[] GetBytes()
        {
            // Renders on first use and keeps the result; later calls return the same array until
            // BackgroundColor changes.
            return bytes ?? (bytes = Render());
        }

        private byte[] Render()
        {
            // Produces a 72x72 bitmap filled with BackgroundColor converted to a System.Drawing
            // color, encoded by ImageToByte before the graphics and bitmap are disposed.
            using (var image = new System.Drawing.Bitmap(72, 72))
            {
                using (var g = System.Drawing.Graphics.FromImage(image))
                {
                    g.Clear(System.Drawing.Color.Black);
                    g.Clear(BackgroundColor.ToDrawingColor());
                }
                return image.ImageToByte();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class StreamDeckButtonConditionalState : StreamDeckButtonState
    {
        /// <summary>
        /// Expression that decides whether this secondary state applies; it starts from an empty
        /// string, like TextExpression.
        /// </summary>
        public ExpressionValue IsEnabledExpression { get; set; } = "";
    }
}
