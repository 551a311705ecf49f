/*
 * Draws a horizontal bar gauge into backingStore: the background image across the whole control,
 * then, for a positive percent, a FillBrush rectangle with a matching slice of GaugeImage drawn
 * over it. HorizontalGaugeAlignment chooses where the bar grows from: the left edge, the right
 * edge or outward from the centre. The gauge image is cropped rather than scaled, so as the
 * percent grows more of the picture is revealed in place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class HorizontalGauge : GaugeBase
    {
        public static readonly DependencyProperty HorizontalGaugeAlignmentProperty =
        DependencyProperty.Register(
            nameof(HorizontalGaugeAlignment),
            typeof(HorizontalAlignment),
            typeof(HorizontalGauge),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, RenderChanged));

        public HorizontalAlignment HorizontalGaugeAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalGaugeAlignmentProperty);
            set => SetValue(HorizontalGaugeAlignmentProperty, value);
        }

        protected override void Render(double percent)
        {
            // The cast gives null if GaugeImage is an ImageSource but not a BitmapSource; cropping
            // needs pixel sizes.
            var gaugeBitmap = GaugeImage as BitmapSource;
            // Open clears the group's old content, and Close in the finally commits whatever was
            // drawn. An early return therefore leaves nothing for zero height and only the
            // background for zero percent.
            var drawingContext = backingStore.Open();
            try
            {
                if (double.IsNaN(ActualHeight) || ActualHeight <= 0)
                {
                    return;
                }

                if (BackgroundImage != null)
                {
                    BackgroundImage.Freeze();
                    drawingContext.DrawImage(BackgroundImage, new Rect(0, 0, ActualWidth, ActualHeight));
                }

                if (percent <= 0)
                {
                    return;
                }

                // Stretch matches no case, so with that value only the background is drawn.
                switch (HorizontalGaugeAlignment)
                {
                    case System.Windows.HorizontalAlignment.Left:
                        DrawLeftToRight(gaugeBitmap, drawingContext, percent);
                        break;
                    case System.Windows.HorizontalAlignment.Center:
                        DrawCenter(gaugeBitmap, drawingContext, percent);
                        break;
                    case System.Windows.HorizontalAlignment.Right:
                        DrawRightToLeft(gaugeBitmap, drawingContext, percent);
                        break;
                }
            }
            finally
            {
                drawingContext.Close();
            }
        }

        private void DrawRightToLeft(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            // Example: width 200 and percent 0.25 give a 50-wide rect starting at x 150, against
            // the right edge.
            Rect fillRect = new Rect(ActualWidth - (percent * ActualWidth), 0, percent * ActualWidth, ActualHeight);
            if (FillBrush != null)
            {
                FillBrush.Freeze();
                drawingContext.DrawRectangle(FillBrush, null, fillRect);
            }

            if (gaugeBitmap != null)
            {
                // Takes the rightmost pixels of the image: with a 400-pixel bitmap the same 0.25
                // gives 100 pixels starting at pixel 300, drawn into the 50-wide fillRect.
                int imageWidth = (int)(gaugeBitmap.PixelWidth * percent);
                var imageRect = new Int32Rect(gaugeBitmap.PixelWidth - imageWidth, 0, imageWidth, gaugeBitmap.PixelHeight);
                // Truncation can give zero width for small percents (0.002 x 400 = 0.8 becomes 0);
                // this check skips the crop then.
                if (imageRect.Width > 0 && imageRect.Height > 0)
                {
                    var croppedBitmap = new CroppedBitmap(gaugeBitmap, imageRect);
                    croppedBitmap.Freeze();
                    drawingContext.DrawImage(croppedBitmap, fillRect);
                }
            }
        }

        private void DrawLeftToRight(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            Rect fillRect = new Rect(0, 0, percent * ActualWidth, ActualHeight);
            if (FillBrush != null)
            {
                FillBrush.Freeze();
                drawingContext.DrawRectangle(FillBrush, null, fillRect);
            }

            if (gaugeBitmap != null)
            {
                // Clamped so the crop never reaches past the bitmap's right edge; it starts at
                // pixel 0 to match the left-anchored fill.
                var imageRect = new Int32Rect(0, 0, (int)Math.Min(Math.Max(0,gaugeBitmap.PixelWidth * percent), gaugeBitmap.PixelWidth), gaugeBitmap.PixelHeight);
                if (imageRect.Width > 0 && imageRect.Height > 0)
                {
                    var croppedBitmap = new CroppedBitmap(gaugeBitmap, imageRect);
                    croppedBitmap.Freeze();
                    drawingContext.DrawImage(croppedBitmap, fillRect);
                }
            }
        }

        private void DrawCenter(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            // Centred: width 200 at 0.25 gives a 50-wide rect at x 75, leaving 75 on each side.
            Rect fillRect = new Rect((ActualWidth - (percent * ActualWidth)) / 2, 0, percent * ActualWidth, ActualHeight);
            if (FillBrush != null)
            {
                drawingContext.DrawRectangle(FillBrush, null, fillRect);
            }

            if (gaugeBitmap != null)
            {
                int imageWidth = (int)(gaugeBitmap.PixelWidth * percent);
                // The crop is centred the same way: 400 pixels at 0.25 give 100 pixels from pixel
                // 150, so the visible slice lines up with the middle of the image.
                var imageRect = new Int32Rect((gaugeBitmap.PixelWidth - imageWidth) / 2, 0, imageWidth, gaugeBitmap.PixelHeight);
                if (imageRect.Width > 0 && imageRect.Height > 0)
                {
                    var croppedBitmap = new CroppedBitmap(gaugeBitmap, imageRect);
                    croppedBitmap.Freeze();
                    drawingContext.DrawImage(croppedBitmap, fillRect);
                }
            }
        }
    }
}
