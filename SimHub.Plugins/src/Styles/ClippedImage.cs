/*
 * Makes an Image clip itself to the rectangle its bitmap actually occupies after stretching, with
 * CornerRadius rounded corners. The clip is rebuilt by UpdateClip on Loaded, on SizeChanged, after
 * every arrange pass and whenever CornerRadius changes. UpdateClip gets the rectangle from
 * GetImageRenderRect, which maps the Stretch mode to a position and size inside the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Styles
{
    public partial class ClippedImage : Image
    {
        /// <summary>
        /// AffectsRender and the change callback together make a new radius redraw the control with
        /// a rebuilt clip.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(double),
                typeof(ClippedImage),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnCornerRadiusChanged));

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public ClippedImage()
        {
            Loaded += (s, e) => UpdateClip();
            SizeChanged += (s, e) => UpdateClip();
        }

        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClippedImage)d).UpdateClip();
        }

        /// <summary>
        /// Rebuilding after arrange keeps the clip in step with the final size, even when layout
        /// changes without a SizeChanged the clip has yet seen.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var size = base.ArrangeOverride(arrangeSize);
            UpdateClip();
            return size;
        }

        /// <summary>
        /// Clips to the rectangle the bitmap occupies, with CornerRadius rounded corners; no clip
        /// while there is no source or no size yet.
        /// </summary>
        private void UpdateClip()
        {
            if (Source == null || Source.Width <= 0 || Source.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                Clip = null;
                return;
            }
            // Source.Width and Source.Height are in device-independent units, the same units as
            // ActualWidth and ActualHeight.
            var rect = GetImageRenderRect(new Size(Source.Width, Source.Height), new Size(ActualWidth, ActualHeight), Stretch);
            Clip = new RectangleGeometry(rect, CornerRadius, CornerRadius);
        }

        /// <summary>
        /// For example, a 200x100 source in a 100x100 control gives scaleX 0.5 and scaleY 1.
        /// Uniform takes 0.5 and gives a 100x50 rectangle at (0,25). UniformToFill takes 1 and
        /// gives 200x100 at (-50,0), so the clip reaches past the control on both sides.
        /// </summary>
        private static Rect GetImageRenderRect(Size sourceSize, Size containerSize, Stretch stretch)
        {
            if (stretch == Stretch.None)
            {
                // With Stretch.None the bitmap keeps its own size, and the rectangle is anchored
                // at the top-left corner.
                return new Rect(0, 0, sourceSize.Width, sourceSize.Height);
            }

            double scaleX = containerSize.Width / sourceSize.Width;
            double scaleY = containerSize.Height / sourceSize.Height;

            if (stretch == Stretch.Uniform)
            {
                double scale = Math.Min(scaleX, scaleY);
                Size scaled = new Size(sourceSize.Width * scale, sourceSize.Height * scale);
                return new Rect(new Point((containerSize.Width - scaled.Width) / 2, (containerSize.Height - scaled.Height) / 2), scaled);
            }
            else if (stretch == Stretch.UniformToFill)
            {
                double scale = Math.Max(scaleX, scaleY);
                Size scaled = new Size(sourceSize.Width * scale, sourceSize.Height * scale);
                return new Rect(new Point((containerSize.Width - scaled.Width) / 2, (containerSize.Height - scaled.Height) / 2), scaled);
            }
            // Stretch.Fill as fallback
            return new Rect(0, 0, containerSize.Width, containerSize.Height);
        }
    }
}
