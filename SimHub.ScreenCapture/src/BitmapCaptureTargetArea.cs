/*
 * Describes a crop rectangle and a cursor-drawing flag for a bitmap capture target, and raises
 * change notifications for binding. A non-serialized override area can replace it at capture time.
 * GetEffectiveArea returns the override when one is set, otherwise the area itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;

namespace SimHub.ScreenCapture
{
    public class BitmapCaptureTargetArea : INotifyPropertyChanged
    {
        /// <summary>
        /// Built fresh on each read from the four fields, so changing any of them also raises a
        /// notification for Rectangle.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return new Rectangle(Left, Top, Width, Height); }
        }


        private int top;
        private int left;
        private int height;
        private int width;
        private bool renderCursor;
        private BitmapCaptureTargetArea areaOverride;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Top
        {
            get { return top; }
            set {
                // Setting an equal value raises nothing; a real change notifies Rectangle first,
                // then Top, and the other three setters follow the same pattern.
                if (top == value) return;
                top = value;
                OnPropertyChanged(nameof(Rectangle));
                OnPropertyChanged(nameof(Top));
            }
        }

        public int Left
        {
            get { return left; }
            set { 
                if (left == value) return;
                left = value;
                OnPropertyChanged(nameof(Rectangle));
                OnPropertyChanged(nameof(Left));
            }
        }

        public int Height
        {
            get { return height; }
            set { 
                if (height == value) return; 
                height = value;
                OnPropertyChanged(nameof(Rectangle));
                OnPropertyChanged(nameof(Height));
            }
        }

        public int Width
        {
            get { return width; }
            set { 
                if (width == value) return; 
                width = value;
                OnPropertyChanged(nameof(Rectangle));
                OnPropertyChanged(nameof(Width));
            }
        }

        public bool RenderCursor
        {
            get { return renderCursor; }
            set { 
                if (renderCursor == value) return;
                renderCursor = value;
                OnPropertyChanged(nameof(RenderCursor));
            }
        }

        /// <summary>
        /// Kept out of JSON, so only the base rectangle and the flag are persisted. The class does
        /// not override Equals, so the setter's check compares references.
        /// </summary>
        [JsonIgnore]
        public BitmapCaptureTargetArea AreaOverride
        {
            get { return areaOverride; }
            set
            {
                if (object.Equals(areaOverride, value)) return;
                areaOverride = value;
                OnPropertyChanged(nameof(AreaOverride));
            }
        }

        /// <summary>
        /// Resolves only one level: an override's own AreaOverride is not consulted.
        /// </summary>
        public BitmapCaptureTargetArea GetEffectiveArea()
        {
            return AreaOverride ?? this;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
