/*
 * Draws one text string into a WPF element through a DrawingGroup backing store. OnRender draws
 * the backing store, and later content changes rewrite that group instead of needing a new render
 * pass. Every registered property change goes through UpdateFont, which drops the cached Typeface
 * and FormattedText and redraws at once. GetFormattedText rebuilds the text only when the cache is
 * empty or Text differs. On every draw it resets the wrapping bounds to the element's size.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class TextItemRenderer : FrameworkElement
    {
        /// <summary>
        /// Protected, so derived classes can draw into the same group that the element shows.
        /// </summary>
        protected DrawingGroup backingStore = new DrawingGroup();

        /// <summary>
        /// Like the other font properties, a size change clears the cached text so the new size
        /// takes effect.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextItemRenderer), new PropertyMetadata(10d, UpdateFont));

        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register("FillBrush", typeof(Brush), typeof(TextItemRenderer), new PropertyMetadata(Brushes.Black, UpdateFont));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextItemRenderer), new PropertyMetadata(FontStyles.Normal, UpdateFont));

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextItemRenderer), new PropertyMetadata(FontWeights.Normal, UpdateFont));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextItemRenderer), new PropertyMetadata(SystemFonts.MessageFontFamily, UpdateFont));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextItemRenderer), new PropertyMetadata(null, UpdateFont));

        /// <summary>
        /// Cached between renders and cleared by UpdateFont.
        /// </summary>
        private FormattedText _FormattedText;

        private Typeface typeFace;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Refreshes the group before drawing it, so the first render after a resize uses the
            // new ActualWidth and ActualHeight.
            Render();

            // Draws the group itself, so later Render calls that reopen it change what is
            // displayed.
            drawingContext.DrawDrawing(backingStore);
        }

        /// <summary>
        /// FontSizeConverter lets markup give a size as a string with a unit, such as "12pt".
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public System.Windows.FontStyle FontStyle
        {
            get => (System.Windows.FontStyle)GetValue(FontStyleProperty);
            set => SetValue(FontStyleProperty, value);
        }

        public Brush FillBrush
        {
            get => (Brush)GetValue(FillBrushProperty);
            set => SetValue(FillBrushProperty, value);
        }

        /// <summary>
        /// Clears the typeface because the font family, style or weight may have changed, and
        /// clears the formatted text because the size, brush or text may have changed. Render then
        /// rebuilds both.
        /// </summary>
        static void UpdateFont(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextItemRenderer).typeFace = null;
            (d as TextItemRenderer)._FormattedText = null;
            (d as TextItemRenderer).Render();
        }

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }

        public FontFamily FontFamily
        {
            get => (FontFamily)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        protected virtual void Render()
        {
            // Opening the group discards its previous contents, so when the size check fails the
            // element shows nothing.
            DrawingContext dc = backingStore.Open();
            try
            {
                // Skips drawing while the element has no laid-out size, for example before the
                // first layout pass, when both actual sizes are 0.
                if (double.IsNaN(this.ActualHeight) == false && ActualWidth > 0 && ActualHeight > 0)
                {
                    GetFormattedText();

                    dc.DrawText(_FormattedText, new Point(0.0, 0.0));
                }
            }
            finally
            {
                dc.Close();
            }
        }

        private FormattedText GetFormattedText()
        {
            typeFace = typeFace ?? new Typeface(
                                            FontFamily,
                                            FontStyle,
                                            FontWeight,
                                            FontStretches.Normal);
            // A change in Text alone is also caught here by comparing against the cached string;
            // other font changes rely on UpdateFont clearing the cache.
            if (_FormattedText == null || _FormattedText.Text != Text)
            {
                // Culture and flow direction are fixed, and a null Text is drawn as an empty
                // string.
                _FormattedText = new FormattedText(
                        Text ?? "",
                        CultureInfo.GetCultureInfo("en-us"),
                        System.Windows.FlowDirection.LeftToRight,
                        typeFace,
                        FontSize,
                        FillBrush);
            }

            // Set on every call, so the text wraps and trims to the current size even when the
            // cached object is reused.
            _FormattedText.MaxTextWidth = ActualWidth;
            _FormattedText.MaxTextHeight = ActualHeight;

            return _FormattedText;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
