/*
 * Holds one frame of LED colours as a sparse map from LED index to colour, plus a separately
 * tracked highest index that sets the frame's width even where no colour is stored. Frames are
 * built through the indexer, Fill, ToLedResult or Clone. They are combined with Merge, which
 * overlays at an offset and alpha-blends translucent colours, or with Stack, which appends after
 * the current width. ToArray flattens a frame into a dense array, blended over a base colour and
 * brightness-corrected. Unset LEDs read back as transparent. Replacing the map, Position or
 * Columns raises PropertyChanged, but writing into an existing map through the indexer does not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    public class LedResult : IEquatable<LedResult>, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null for a null array, and a null preference falls back to
        /// HSLPreference.Default. Every array slot is written, so a 10-element array gives Width 10
        /// even if its trailing colours are transparent and store nothing.
        /// </summary>
        public static LedResult ToLedResult(HSLPreference? hslPreference, Color[] colors)
        {
            if (colors == null)
            {
                return null;
            }
            
            var ledResult = new LedResult(hslPreference ?? HSLPreference.Default);
            for (var index = 0; index < colors.Length; index++)
            {
                ledResult[index] = colors[index];
            }

            return ledResult;
        }

        /// <summary>
        /// Sparse storage: only LEDs holding a colour other than exact Color.Transparent have
        /// entries, and the map stays null until the first such write.
        /// </summary>
        private Dictionary<int, Color> colors;
        
        private int columns = -1;
        
        /// <summary>
        /// The indexer compares against this ARGB value, so other zero-alpha colours with different
        /// RGB values are still stored.
        /// </summary>
        private static readonly int transparent = Color.Transparent.ToArgb();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// MaximumLedIndex starts at -1, so a new result has Width 0.
        /// </summary>
        public int Width => MaximumLedIndex + 1;

        public LedResultGraphics Graphics()
        {
            return new LedResultGraphics(this, HSLPreference);
        }

        private Dictionary<int, Color> Colors
        {
            get => colors;
            set
            {
                // Dictionaries compare by reference here, so the event fires only when the map
                // object is replaced, not when its entries change.
                if (Equals(colors, value))
                {
                    return;
                }

                colors = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Colors)));
            }
        }

        private void InitColors()
        {
            if (Colors != null)
            {
                return;
            }

            Colors = new Dictionary<int, Color>();
        }

        private int MaximumLedIndex = -1;

        private int position;

        public int Position
        {
            get => position;
            set
            {
                if (position == value)
                {
                    return;
                }

                position = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Position)));
            }
        }

        public Color this[int index]
        {
            get
            {
                var col = Colors;
                if (col == null)
                {
                    return Color.Transparent;
                }

                return col.GetValueOrDefault(index, Color.Transparent);
            }
            set
            {
                // Writing exact transparent deletes the entry instead of storing it, which keeps
                // the map sparse. The width still grows to include index either way.
                if (value.ToArgb() == transparent)
                {
                    Colors?.Remove(index);
                }
                else
                {
                    InitColors();
                    Colors[index] = value;
                }

                MaximumLedIndex = Math.Max(MaximumLedIndex, index);
            }
        }

        public LedResult(HSLPreference hslPreference)
        {
            HSLPreference = hslPreference;
        }

        /// <summary>
        /// Sets the width to ledCount and drops all colours, so every LED reads as transparent. A
        /// ledCount of 0 gives Width 0.
        /// </summary>
        public void Clear(int ledCount)
        {
            MaximumLedIndex = ledCount - 1;
            Colors = null;
        }

        public int GetMaximumLedIndex()
        {
            return MaximumLedIndex;
        }

        /// <summary>
        /// Produces Width colours, each blended over blendColor (black by default) and then
        /// brightness-adjusted. An unset LED is transparent, so AlphaBlend returns the base colour
        /// for it.
        /// </summary>
        internal Color[] ToArray(double brightness, HSLPreference hslPreference, Color? blendColor = null)
        {
            var colors = new Color[GetMaximumLedIndex() + 1];
            for (var i = 0; i < colors.Length; i++)
            {
                var color = this[i];
                color = AlphaBlend(blendColor ?? Color.Black, color);
                colors[i] = Brightness(color, brightness, hslPreference);
            }

            return colors;
        }

        public Color Brightness(Color color, double brightness, HSLPreference hslPreference)
        {
            return ColorBrightness.ApplyBrightness(color, brightness, hslPreference);
        }

        /// <summary>
        /// The final assignment overrides the growth done by the indexer, so the width ends up
        /// exactly ledCount even if the frame was wider before.
        /// </summary>
        internal void Fill(int ledCount, Color color)
        {
            for (var index = 0; index < ledCount; index++)
            {
                this[index] = color;
            }

            MaximumLedIndex = ledCount - 1;
        }

        /// <summary>
        /// Overlays ledResult shifted by startPosition, or by its own Position when none is given.
        /// For example, position 3 puts its LED 2 at index 5. Columns is reset to -1.
        /// </summary>
        internal void Merge(LedResult ledResult, int? startPosition = null)
        {
            var position = startPosition ?? ledResult.Position;
            MaximumLedIndex = Math.Max(ledResult.MaximumLedIndex + position, MaximumLedIndex);
            Columns = -1;
            var startIndex = position;
            if (ledResult.Colors != null)
            {
                foreach (var keyValuePair in ledResult.Colors)
                {
                    var newIndex = keyValuePair.Key + startIndex;
                    // Opaque colours and LEDs not yet present overwrite directly, while
                    // translucent colours over an existing entry are blended on top. When the map
                    // is null the comparison is false, but blending over transparent then returns
                    // the new colour unchanged.
                    if (keyValuePair.Value.A == 255 || Colors?.ContainsKey(newIndex) == false)
                    {
                        this[newIndex] = keyValuePair.Value;
                    }
                    else
                    {
                        var oldColor = this[newIndex];
                        this[newIndex] = AlphaBlend(oldColor, keyValuePair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Appends ledResult after the current last LED. With this max index 4 and the other's 2,
        /// the new max is 7 and its LED 0 lands at index 5. An empty other (max -1) adds no width.
        /// </summary>
        internal void Stack(LedResult ledResult)
        {
            var max = GetMaximumLedIndex();
            if (ledResult.MaximumLedIndex >= 0)
            {
                MaximumLedIndex += ledResult.MaximumLedIndex + 1;
            }

            if (ledResult.Colors != null)
            {
                foreach (var keyValuePair in ledResult.Colors)
                {
                    this[keyValuePair.Key + max + 1] = keyValuePair.Value;
                }
            }
        }

        /// <summary>
        /// Only widens the frame to cover both bounds; it never shrinks it or adds colours.
        /// </summary>
        internal void BlankBounds(int bound1, int bound2)
        {
            MaximumLedIndex = new[] { MaximumLedIndex, bound1, bound2 }.Max();
        }

        public int Columns
        {
            get => columns;
            set
            {
                if (columns == value)
                {
                    return;
                }

                columns = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Columns)));
            }
        }

        public LedsGameData UsedData { get; internal set; }

        public HSLPreference HSLPreference { get; }

        /// <summary>
        /// Fully transparent or fully opaque inputs return a colour directly; any other foreground
        /// alpha mixes each channel.
        /// </summary>
        public static Color AlphaBlend(Color BackGround, Color ForeGround)
        {
            if (ForeGround.A == 0) return BackGround;
            if (BackGround.A == 0) return ForeGround;
            if (ForeGround.A == 255) return ForeGround;

            //  convert [0,255] alpha range into [1,256] range
            var Alpha = Convert.ToInt32(ForeGround.A) + 1;

            //  calculate alpha-blending for each Argb value (0,R,G,B)
            //  Always enter BackGround first and ForeGround second
            //  Divide by 256 (8-bit right shift) formula
            //  NewColor = ((Alpha*FG) + ((256-Alpha) * BG)) / 256

            var NewB = (Alpha * ForeGround.B + (256 - Alpha) * BackGround.B) >> 8;
            // Worked example: foreground alpha 127 gives Alpha 128, so red 200 over red 100
            // becomes (128*200 + 128*100) >> 8 = 150.
            var NewG = (Alpha * ForeGround.G + (256 - Alpha) * BackGround.G) >> 8;
            var NewR = (Alpha * ForeGround.R + (256 - Alpha) * BackGround.R) >> 8;
            // The result keeps the foreground alpha unless the background is opaque, in which case
            // it becomes fully opaque.
            var NewA = ForeGround.A;
            if (BackGround.A == 255) NewA = 255;

            if (NewA > 255) NewA = 255;
            if (NewR > 255) NewR = 255;
            if (NewG > 255) NewG = 255;
            if (NewB > 255) NewB = 255;

            return Color.FromArgb(Math.Abs(NewA), Math.Abs(NewR), Math.Abs(NewG), Math.Abs(NewB));
        }

        /// <summary>
        /// Copies the colour map into a new dictionary so the clone's entries are independent.
        /// UsedData is not copied.
        /// </summary>
        internal LedResult Clone()
        {
            return new LedResult(HSLPreference)
            {
                Colors = Colors?.ToDictionary(i => i.Key, i => i.Value),
                MaximumLedIndex = MaximumLedIndex,
                Columns = Columns,
                Position = Position
            };
        }

        /// <summary>
        /// Position, HSLPreference and UsedData are ignored, and colours match by ARGB value. A
        /// null map and an empty map differ in Count, so a cleared result does not equal one whose
        /// colours were all removed.
        /// </summary>
        public bool Equals(LedResult other)
        {
            if (other == null || other.MaximumLedIndex != MaximumLedIndex || other.Columns != Columns || other.Colors?.Count != Colors?.Count)
            {
                return false;
            }

            if (Colors?.Count() > 0)
            {
                foreach (var keyValuePair in Colors)
                {
                    if (other.Colors?.TryGetValue(keyValuePair.Key, out var i) == true && i.ToArgb() == keyValuePair.Value.ToArgb())
                    {
                        continue;
                    }

                    return false;
                }
            }

            return true;
        }
    }
}
