/*
 * Base for colour and image gauges that render into a retained DrawingGroup. OnRender draws
 * backingStore, and each property change calls Render, which passes Percent through Clamp(0, 1)
 * into the virtual Render(double) that subclasses override to refill backingStore. A FillColor
 * change also rebuilds and freezes FillBrush before rendering, so the new colour is in place
 * before any drawing.
 */
using System.Windows;
using System.Windows.Media;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using static TaltaZa.Extensions.LinqExtensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class GaugeBase : FrameworkElement
    {
        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register(
                nameof(FillColor),
                typeof(Color),
                typeof(GaugeBase),
                new FrameworkPropertyMetadata(Colors.Transparent, ColorChanged));

        public static readonly DependencyProperty BackgroundImageProperty =
        DependencyProperty.Register(
            nameof(BackgroundImage),
            typeof(ImageSource),
            typeof(GaugeBase),
            new FrameworkPropertyMetadata(null, RenderChanged));

        public static readonly DependencyProperty GaugeImageProperty =
            DependencyProperty.Register(
                nameof(GaugeImage),
                typeof(ImageSource),
                typeof(GaugeBase),
                new FrameworkPropertyMetadata(null, RenderChanged));

        public static readonly DependencyProperty PercentProperty =
            DependencyProperty.Register(
                nameof(Percent),
                typeof(double),
                typeof(GaugeBase),
                new PropertyMetadata(0.0, RenderChanged));

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>
        /// Freezing lets drawings hold the brush without change tracking; a new brush is made for
        /// each colour.
        /// </summary>
        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GaugeBase)d).FillBrush = new SolidColorBrush(((GaugeBase)d).FillColor);
            ((GaugeBase)d).FillBrush.Freeze();
            ((GaugeBase)d).Render();
        }

        /// <summary>
        /// Renders at once instead of using AffectsRender, since the new content goes into
        /// backingStore, which the screen already shows.
        /// </summary>
        protected static void RenderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GaugeBase)d).Render();
        }

        public ImageSource BackgroundImage
        {
            get => (ImageSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }
        public ImageSource GaugeImage
        {
            get => (ImageSource)GetValue(GaugeImageProperty);
            set => SetValue(GaugeImageProperty, value);
        }

        public double Percent
        {
            get => (double)GetValue(PercentProperty);
            set => SetValue(PercentProperty, value);
        }

        /// <summary>
        /// The shared, already frozen transparent brush until FillColor is set.
        /// </summary>
        protected Brush FillBrush = Brushes.Transparent;
        protected DrawingGroup backingStore = new DrawingGroup();

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Render();

            // Draw the result to the screen.
            drawingContext.DrawDrawing(backingStore);
        }

        protected virtual void Render()
        {
            Render(GetPercent());
        }

        protected double GetPercent()
        {
            return Percent.Clamp(0, 1);
        }

        /// <summary>
        /// Empty here, so a plain GaugeBase draws nothing into backingStore.
        /// </summary>
        protected virtual void Render(double percent)
        {

        }


    }
}
