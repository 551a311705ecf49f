/*
 * Defines a matrix font with two glyph tables: printable characters keyed by code and gear glyphs
 * keyed by gear number. Kind flags choose which tables are active. Characters lists the active
 * glyphs for editing, and while doing so it brings gear glyph labels and sizes in line with
 * GearWidth and GearHeigth. PrintGear turns a gear string into a number, fetches its glyph and
 * stamps its lit pixels onto a target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.MatrixFonts
{
    public class MatrixFont : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Raises the flag properties and Characters too, because all three are derived from Kind.
        /// </summary>
        public FontKind Kind
        {
            get => kind;
            set
            {
                if (kind == value)
                {
                    return;
                }
                kind = value;
                RaisePropertyChanged(nameof(IsGearFont));
                RaisePropertyChanged(nameof(IsTextFont));
                RaisePropertyChanged(nameof(Characters));
                RaisePropertyChanged(nameof(Kind));
            }
        }

        public bool IsGearFont
        {
            get => Kind.HasFlag(FontKind.GearFont);
            set
            {
                if (IsGearFont == value)
                {
                    return;
                }
                // Clearing uses XOR, which only runs when the flag is set (equal values return
                // above), so it removes just that flag. The default Kind has both flags.
                Kind = value ? Kind | FontKind.GearFont : Kind ^ FontKind.GearFont;
                RaisePropertyChanged(nameof(IsGearFont));
            }
        }

        public bool IsTextFont
        {
            get => Kind.HasFlag(FontKind.Text);
            set
            {
                if (IsTextFont == value)
                {
                    return;
                }

                Kind = value ? Kind | FontKind.Text : Kind ^ FontKind.Text;
                RaisePropertyChanged(nameof(IsTextFont));
            }
        }

        /// <summary>
        /// Returns the x where the next glyph should start. For example, gear "3" on an 8-wide
        /// glyph at x 10 draws columns 10 to 17 and returns 18.
        /// </summary>
        public int PrintGear(IMatrixFontPrintable target, string gear, int x, int y, Color color)
        {
            var intgear = GearFromString(gear);
            var gchar = GetGearChar(intgear);
            x = PrintChar(target, gchar, x, y, color);
            return x;

        }

        /// <summary>
        /// Only lit pixels are written; unlit ones leave the target untouched, so the glyph is
        /// drawn over what is already there.
        /// </summary>
        private int PrintChar(IMatrixFontPrintable target, MatrixChar gchar, int x, int y, Color color)
        {
            for (int i = 0; i < gchar.Width; i++)
            {
                for (int j = 0; j < gchar.Height; j++)
                {
                    if (gchar.GetPixel(i, j).Enabled)
                    {
                        target.SetPixel(x + i, y + j, color);
                    }
                }
            }

            return x + gchar.Width;
        }

        /// <summary>
        /// Null is read as "N". R, R2 and R3 in any case map to -1, -2 and -3, and N maps to 0.
        /// Anything else is parsed as an integer, and a failed parse leaves 0, so "P" also gives
        /// neutral.
        /// </summary>
        public static int GearFromString(string gear)
        {
            gear = gear ?? "N";
            if (gear.Equals("R", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            if (gear.Equals("R2", StringComparison.OrdinalIgnoreCase))
            {
                return -2;
            }
            if (gear.Equals("R3", StringComparison.OrdinalIgnoreCase))
            {
                return -3;
            }
            if (gear.Equals("N", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            int.TryParse(gear, out var ret);
            return ret;
        }

        /// <summary>
        /// Text glyphs cover codes 32 to 125 and are labelled with their character. Gear glyphs
        /// cover -2 to 20, and each enumeration overwrites their label, size and fixed-size flag.
        /// For example, GearWidth 5, GearHeigth 7 and gear -1 give "5x7 Gear R". Gear -3 is not
        /// listed.
        /// </summary>
        public IEnumerable<MatrixChar> Characters
        {
            get
            {
                if (IsTextFont)
                {
                    for (int i = 32; i <= 125; i++)
                    {

                        var ch = CharactersFont.GetOrAdd(i, () => new MatrixChar());
                        ch.Label = ((char)i).ToString();
                        yield return ch;
                    }
                }
                if (IsGearFont)
                {
                    for (int i = -2; i <= 20; i++)
                    {
                        var ch = GearFont.GetOrAdd(i, () => new MatrixChar());
                        ch.Label = string.Format("{0}x{1} Gear ",GearWidth,GearHeigth) + GearToString(i);
                        ch.Width = GearWidth;
                        ch.Height = GearHeigth;
                        ch.IsFixedSize = true;
                        yield return ch;
                    }
                }
            }
        }


        /// <summary>
        /// Raises Characters because gear glyph labels and sizes come from this value.
        /// </summary>
        public int GearWidth
        {
            get => gearWidth; set
            {
                if (gearWidth == value)
                    return;
                gearWidth = value;
                RaisePropertyChanged(nameof(Characters));
                RaisePropertyChanged(nameof(GearWidth));
            }
        }

        public int GearHeigth
        {
            get => gearHeigth;
            set
            {
                if (gearHeigth == value)
                    return;
                gearHeigth = value;
                RaisePropertyChanged(nameof(Characters));
                RaisePropertyChanged(nameof(GearHeigth));
            }
        }

        [JsonIgnore]
        public string Name
        {
            get => name;
            private set
            {
                if (string.Equals(name, value))
                {
                    return;
                }
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Public fields, so Newtonsoft.Json serializes both tables; Name is excluded and comes
        /// from the file name instead.
        /// </summary>
        public Dictionary<int, MatrixChar> GearFont = new Dictionary<int, MatrixChar>();
        public Dictionary<int, MatrixChar> CharactersFont = new Dictionary<int, MatrixChar>();

        private FontKind kind = FontKind.Text | FontKind.GearFont;
        private int gearWidth=8;
        private int gearHeigth=8;
        private string name;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Inverse of GearFromString for -2 to 0; -3 and positive gears become plain numbers.
        /// </summary>
        public static string GearToString(int gear)
        {
            if (gear == -2)
            {
                return "R2";
            }
            if (gear == -1)
            {
                return "R";
            }
            if (gear == 0)
            {
                return "N";
            }

            return gear.ToString();
        }

        /// <summary>
        /// A glyph created here is 8 by 8 whatever GearWidth and GearHeigth say. It takes the
        /// font's gear size only once Characters is enumerated.
        /// </summary>
        internal MatrixChar GetGearChar(int gear)
        {
            return GearFont.GetOrAdd(gear, () => new MatrixChar { Height = 8, Width = 8 });
        }

        /// <summary>
        /// FromJsonGZipFile is tried first. Any exception falls back to FromJsonFile, and an
        /// exception from that reaches the caller. A non-null result is named after the file
        /// without its extension.
        /// </summary>
        internal static MatrixFont LoadFromFile(string fileName)
        {
            MatrixFont font = null;
            try
            {
                font = JsonExtensions.FromJsonGZipFile<MatrixFont>(fileName);
            }
            catch
            {
                font = JsonExtensions.FromJsonFile<MatrixFont>(fileName);
            }

            if (font != null)
            {
                font.Name = Path.GetFileNameWithoutExtension(fileName);
            }
            return font;
        }

        #endregion
    }
}
