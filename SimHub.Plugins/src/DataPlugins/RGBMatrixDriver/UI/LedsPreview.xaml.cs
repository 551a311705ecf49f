/*
 * Shows a matrix of LED swatches built from a MatrixResult. Setting MatrixResult runs a static
 * callback that grows the shared model's LED list to width times height, or to ForcedLedcount when
 * that is positive. The callback then sets Columns to the matrix width and copies each changed
 * pixel colour into the LED at index x + y * width, converting System.Drawing colours to WPF
 * colours. The constructor creates the model and makes it the grid's data context, and the
 * callback depends on that model existing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using Color = System.Windows.Media.Color;
using DColor = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsPreview.xaml
    /// </summary>
    public partial class LedsPreview : UserControl
    {
        /// <summary>
        /// The default of -1 means no forced count, because only values above zero replace the
        /// width times height count.
        /// </summary>
        public static readonly DependencyProperty ForcedLedcountProperty =
            DependencyProperty.Register(nameof(ForcedLedcount), typeof(int), typeof(LedsPreview), new PropertyMetadata(-1));

        public static readonly DependencyProperty DefaultLedBackgroundProperty =
             DependencyProperty.Register("DefaultLedBackground", typeof(Brush), typeof(LedsPreview),
             new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty LedBorderThicknessProperty =
            DependencyProperty.Register("LedBorderThickness", typeof(int), typeof(LedsPreview),
            new PropertyMetadata(2));

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(LedsPreview),
            new PropertyMetadata(0));

        public static readonly DependencyProperty LedCornerRadiusProperty =
            DependencyProperty.Register("LedCornerRadius", typeof(int), typeof(LedsPreview),
            new PropertyMetadata(4));

        public static readonly DependencyProperty LedSizeProperty =
            DependencyProperty.Register("LedSize", typeof(int), typeof(LedsPreview),
            new PropertyMetadata(16));

        /// <summary>
        /// Only this property has a change callback, so changing ForcedLedcount or
        /// InstantPreviewResize rebuilds nothing until a new MatrixResult is set.
        /// </summary>
        public static readonly DependencyProperty MatrixResultProperty =
            DependencyProperty.Register(nameof(MatrixResult), typeof(MatrixResult), typeof(LedsPreview),
         new PropertyMetadata(new MatrixResult(), changedCallBack));

        public LedsPreview()
        {
            InitializeComponent();
            Model = new LedPreviewModel();
            MainGrid.DataContext = Model;
        }

        public MatrixResult MatrixResult
        {
            get => (MatrixResult)GetValue(MatrixResultProperty);
            set => SetValue(MatrixResultProperty, value);
        }

        public int LedBorderThickness
        {
            get => (int)GetValue(LedBorderThicknessProperty);
            set => SetValue(LedBorderThicknessProperty, value);
        }

        /// <summary>
        /// When this is false the LED list only ever grows, so a smaller matrix keeps the extra
        /// LEDs left from an earlier, larger one.
        /// </summary>
        public bool InstantPreviewResize { get; set; }
        public Brush DefaultLedBackground
        {
            get => (Brush)GetValue(DefaultLedBackgroundProperty);
            set => SetValue(DefaultLedBackgroundProperty, value);
        }
        public int ForcedLedcount
        {
            get => (int)GetValue(ForcedLedcountProperty);
            set => SetValue(ForcedLedcountProperty, value);
        }
        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public int LedCornerRadius
        {
            get => (int)GetValue(LedCornerRadiusProperty);
            set => SetValue(LedCornerRadiusProperty, value);
        }

        public int LedSize
        {
            get => (int)GetValue(LedSizeProperty);
            set => SetValue(LedSizeProperty, value);
        }


        private static void changedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var preview = d as LedsPreview;

            // A null MatrixResult fails the pattern match, and the current LEDs are left as they
            // are.
            if (!(preview.MatrixResult is MatrixResult result))
                return;

            var width = result.Width;
            var height = result.Height;

            var ledNumber = width * height;

            // For example, a 10 by 3 matrix targets 30 LEDs, but a ForcedLedcount of 24 targets
            // 24. Pixels whose index is not below the list's actual count are skipped further
            // down.
            if (preview.ForcedLedcount > 0)
                ledNumber = preview.ForcedLedcount;

            while (preview.Model.Leds.Count < ledNumber)
            {
                preview.Model.Leds.Add(new LedModel());
            }

            if (preview.InstantPreviewResize)
                while (preview.Model.Leds.Count > ledNumber)
                {
                    preview.Model.Leds.RemoveAt(preview.Model.Leds.Count - 1);
                }

            // This is overwritten with the matrix width on every update, so any value set from
            // outside is replaced.
            preview.Columns = width;

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var color = result[x, y];
                    var wcolor = color.ToArgb();

                    // The layout is row-major, so pixel (3, 2) in a 10-wide matrix maps to LED 23.
                    // The bounds test skips pixels past the list's end. Comparing ARGB integers
                    // skips LEDs whose colour has not changed, so bound colours are reassigned
                    // only when they differ.
                    if (x + (y * width) < preview.Model.Leds.Count && !wcolor.Equals(preview.Model.Leds[x + (y * width)].OriginalColor.ToArgb()))
                    {

                        // OriginalColor keeps the System.Drawing value that the comparison above
                        // reads, and Color holds the converted WPF value.
                        preview.Model.Leds[x + (y * width)].OriginalColor = color;
                        preview.Model.Leds[x + (y * width)].Color = ToWPFColor(color);
                    }
                }
            }


        }

        public LedPreviewModel Model
        {
            get;
        }

        /// <summary>
        /// Copies the alpha, red, green and blue channels across unchanged.
        /// </summary>
        public static Color ToWPFColor(DColor originalColor)
        {
            return Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
        }
    }
}
