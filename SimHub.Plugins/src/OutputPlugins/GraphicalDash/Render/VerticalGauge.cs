/*
 * Draws a vertical gauge whose filled part grows from the bottom, from the top or outward from the
 * middle, as chosen by VerticalGaugeAlignment. Render draws into the backing store. First it draws
 * BackgroundImage over the whole element. Then, when percent is above zero, it draws a FillBrush
 * rectangle and a matching slice of GaugeImage. The slice takes the same share of the image height
 * as the rectangle takes of the element height, and it is stretched into that rectangle.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class VerticalGauge : GaugeBase
    {
        /// <summary>
        /// Defaults to Bottom, and changes go through RenderChanged. Stretch matches no case in
        /// Render, so with it only the background is drawn.
        /// </summary>
        public static readonly DependencyProperty VerticalGaugeAlignmentProperty = DependencyProperty.Register("VerticalGaugeAlignment", typeof(VerticalAlignment), typeof(VerticalGauge), new FrameworkPropertyMetadata(VerticalAlignment.Bottom, new PropertyChangedCallback(RenderChanged)));

        public VerticalAlignment VerticalGaugeAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalGaugeAlignmentProperty);
            set => SetValue(VerticalGaugeAlignmentProperty, value);
        }

        /// <summary>
        /// percent is used as a fraction of the height, so 0.25 fills a quarter of the element.
        /// </summary>
        protected override void Render(double percent)
        {
             // The cast gives null if GaugeImage is an ImageSource that is not a BitmapSource.
             BitmapSource gaugeBitmap = GaugeImage as BitmapSource;

            DrawingContext dc = backingStore.Open();
            try
            {
                // Nothing is drawn when the height is NaN or zero; opening the group has already
                // cleared its old contents.
                if (double.IsNaN(ActualHeight) == false && ActualHeight > 0)
                {
                    // Draw BackgroundImage
                    if (BackgroundImage != null)
                    {
                        // Frozen before drawing, like the brush and the cropped bitmaps below.
                        BackgroundImage.Freeze();
                        dc.DrawImage(BackgroundImage, new Rect(0, 0, ActualWidth, ActualHeight));
                    }

                    // At zero or below, only the background remains.
                    if (percent > 0)
                    {
                        switch (VerticalGaugeAlignment)
                        {
                            case VerticalAlignment.Bottom:
                                DrawBottomToTop(gaugeBitmap, dc, percent);
                                break;
                            case VerticalAlignment.Top:
                                DrawTopToBottom(gaugeBitmap, dc, percent);
                                break;
                            case VerticalAlignment.Center:
                                DrawCenter(gaugeBitmap, dc, percent);
                                break;
                        }
                    }
                }
            }
            finally
            {
                dc.Close();
            }
        }

        private void DrawBottomToTop(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            // For example, ActualHeight 200 and percent 0.25 give a rectangle that starts at y 150
            // with height 50, touching the bottom edge.
            Rect r = new Rect(0, ActualHeight - (percent * ActualHeight), ActualWidth, percent * ActualHeight);

            if (FillBrush != null)
            {
                FillBrush.Freeze();
                drawingContext.DrawRectangle(FillBrush, null, r);
            }

            if(gaugeBitmap != null)
            { 
                // Truncated to whole pixels. A 400-pixel image at 0.25 keeps 100 rows, cut from y
                // 300, so the slice is the bottom part of the image, drawn into the 50-unit
                // rectangle.
                int heightPercent = (int)(gaugeBitmap.PixelHeight * percent);

                Int32Rect oRect = new Int32Rect(0, gaugeBitmap.PixelHeight - heightPercent, gaugeBitmap.PixelWidth, heightPercent);
                // Truncation can leave zero rows, for example percent 0.001 on a 400-pixel image;
                // then only the brush rectangle is drawn.
                if (oRect.Width > 0 && oRect.Height > 0)
                {
                    CroppedBitmap cb = new CroppedBitmap(gaugeBitmap, oRect);
                    cb.Freeze(); // this will make massive speed gains also for DrawImage

                    drawingContext.DrawImage(cb, r);
                }
            }
        }

        private void DrawTopToBottom(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            // Anchored at the top edge, with the same height as in the bottom case.
            Rect r = new Rect(0, 0, ActualWidth, percent * ActualHeight);

            if (FillBrush != null)
            {
                FillBrush.Freeze();
                drawingContext.DrawRectangle(FillBrush, null, r);
            }

            if (gaugeBitmap != null)
            {
                // Takes the top rows of the image, matching the rectangle's anchor.
                Int32Rect oRect = new Int32Rect(0, 0, gaugeBitmap.PixelWidth, (int)(gaugeBitmap.PixelHeight * percent));
                if (oRect.Width > 0 && oRect.Height > 0)
                {
                    CroppedBitmap cb = new CroppedBitmap(gaugeBitmap, oRect);
                    cb.Freeze();

                    drawingContext.DrawImage(cb, r);
                }
            }
        }

        private void DrawCenter(BitmapSource gaugeBitmap, DrawingContext drawingContext, double percent)
        {
            double totalHeight = percent * ActualHeight;

            // For example, ActualHeight 200 and percent 0.25 give height 50 starting at y 75,
            // leaving 75 above and 75 below.
            Rect r = new Rect(0, (ActualHeight - totalHeight) / 2, ActualWidth, percent * ActualHeight);

            if (FillBrush != null)
            {
                FillBrush.Freeze();
                drawingContext.DrawRectangle(FillBrush, null, r);
            }

            if (gaugeBitmap != null)
            {
                int gaugeHeightPixels = (int)(gaugeBitmap.PixelHeight * percent);

                // Integer division centres the slice: 400 pixels at 0.25 keep 100 rows starting at
                // row 150. When the leftover is odd, as with 401 pixels, the extra row falls below
                // the slice.
                Int32Rect oRect = new Int32Rect(0, (gaugeBitmap.PixelHeight - gaugeHeightPixels) / 2, gaugeBitmap.PixelWidth, gaugeHeightPixels);
                if (oRect.Width > 0 && oRect.Height > 0)
                {
                    CroppedBitmap cb = new CroppedBitmap(gaugeBitmap, oRect);
                    cb.Freeze();

                    drawingContext.DrawImage(cb, r);
                }
            }
        }
    }
}
