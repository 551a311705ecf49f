/*
 * Draws a WPF circular gauge: a scale of major and minor ticks with labels, an optional blurred
 * glow copy of that scale, a three-colour range band, an optional radial arc that fills up to the
 * current value, and a needle that eases toward the current value. Every property change callback
 * goes through OnChanged, which raises refresh events for the scale, background and glass and ORs
 * the affected parts into CurrentAffectedPart. OnRender later rebuilds only the flagged parts and
 * clears each flag it handles. The needle is driven separately by a 15 ms DispatcherTimer whose
 * tick calls UpdateNeedlePosition, which turns the pointer elements and redraws the radial arc one
 * bounded step at a time. All geometry uses degrees measured clockwise from the positive x axis
 * around the point (Radius, Radius).
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CircularGauge
{
    /// <summary>
    /// The template is expected to supply these named parts. OnApplyTemplate and
    /// RefreshScaleInternal fetch them with GetTemplateChild and an as-cast, so a part of another
    /// type comes back null. OnApplyTemplate also fetches an element named PointerImage that is not
    /// declared here.
    /// </summary>
    [TemplatePart(Name = LayoutRootPartName, Type = typeof(Grid))]
    [TemplatePart(Name = BackgroundHostPartName, Type = typeof(Grid))]
    [TemplatePart(Name = HostName, Type = typeof(Grid))]
    [TemplatePart(Name = RadialHostPartName, Type = typeof(Grid))]
    [TemplatePart(Name = TicksHostPartName, Type = typeof(Grid))]
    [TemplatePart(Name = GlowHostPartName, Type = typeof(Grid))]
    [TemplatePart(Name = PointerPartName, Type = typeof(Path))]
    [TemplatePart(Name = GlassPartName, Type = typeof(Path))]
    [TemplatePart(Name = RangeIndicatorLightTemplateName, Type = typeof(Ellipse))]
    [TemplatePart(Name = PointerCapTemplateName, Type = typeof(Ellipse))]
    public class CircularGaugeControl : Control
    {
        #region Parts
        /// <summary>
        /// Raised synchronously from OnChanged as soon as a property flagged Scale changes, before
        /// the scale is rebuilt at the next render. The sender is the gauge and the event args are
        /// null.
        /// </summary>
        public event EventHandler ScaleRefreshed;
        /// <summary>
        /// OnRender draws nothing for the BackGround flag and only clears it, so this event is the
        /// only signal the shown code gives when a background property changes.
        /// </summary>
        public event EventHandler BackgroundRefreshed;
        /// <summary>
        /// Raised for Glass changes such as ShowDialGlass or Radius; like the background, the glass
        /// is not drawn by OnRender.
        /// </summary>
        public event EventHandler GlassRefreshed;

        /// <summary>
        /// Bit set of parts waiting to be redrawn. OnChanged ORs flags into it and OnRender tests
        /// and clears them one group at a time. Flags accumulate across several property changes
        /// until the next render pass, so a burst of changes costs only one rebuild of each part.
        /// </summary>
        private AffectedPart CurrentAffectedPart;

        static CircularGaugeControl()
        {
            // Points the default style key at this type, so WPF looks up the control template from
            // the theme style keyed by CircularGaugeControl and the named parts can be found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularGaugeControl), new FrameworkPropertyMetadata(typeof(CircularGaugeControl)));
        }

        /// <summary>
        /// Shared change callback for the registered properties; each registration passes the parts
        /// its property affects. Events fire immediately, while the flags recorded here are
        /// consumed only when OnRender runs. Properties registered with AffectsRender schedule that
        /// render themselves. Others, such as CurrentValue, ImageSource or ShowNeedle, leave their
        /// flag pending until something else triggers a render.
        /// </summary>
        static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, AffectedPart parts)
        {
            var c = d as CircularGaugeControl;
            // Each group is tested separately because callers pass several flags ORed together.
            // For example, MinValue passes Scale | Range | Radial, which raises ScaleRefreshed but
            // not BackgroundRefreshed.
            if ((parts & AffectedPart.Scale) > 0)
            {
                c.ScaleRefreshed?.Invoke(c, null);
            }
            if ((parts & AffectedPart.BackGround) > 0)
            {
                c.BackgroundRefreshed?.Invoke(c, null);
            }
            if ((parts & AffectedPart.Glass) > 0)
            {
                c.GlassRefreshed?.Invoke(c, null);
            }
            // Adds to the pending set and never replaces it, so a Range change followed by a
            // Radial change before a render leaves both bits set.
            c.CurrentAffectedPart = c.CurrentAffectedPart | parts;
        }

        /// <summary>
        /// Has no change callback, so changing it marks no part for redraw.
        /// </summary>
        public static readonly DependencyProperty IsWebProperty =
            DependencyProperty.Register("IsWeb", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The RangeStyle object created here is the default value for every gauge that does not
        /// set its own. Its RangeColor fills the optimal band, and its tick and label colours apply
        /// to ticks from OptimalRangeStartValue up to, but not including, OptimalRangeEndValue.
        /// </summary>
        public static readonly DependencyProperty OptimalRangeStyleProperty =
            DependencyProperty.Register("OptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new RangeStyle(), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range)));

        /// <summary>
        /// Applies to ticks at or above OptimalRangeEndValue, and colours the band from the end of
        /// the optimal range to the end of the sweep.
        /// </summary>
        public static readonly DependencyProperty AboveOptimalRangeStyleProperty =
           DependencyProperty.Register("AboveOptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new RangeStyle(), FrameworkPropertyMetadataOptions.AffectsRender,
           (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range)));

        /// <summary>
        /// When its Enabled flag is set, RefreshScaleInternal uses this style for labels whose
        /// running label count is even (the 1st, 3rd, 5th label drawn) and ScaleLabelStyle for the
        /// rest. A change is flagged Range only, and the Range branch of OnRender redraws the band,
        /// not the labels.
        /// </summary>
        public static readonly DependencyProperty AlternateScaleLabelStyleProperty =
     DependencyProperty.Register("AlternateScaleLabelStyle", typeof(AlternateScaleLabelStyle), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new AlternateScaleLabelStyle(), FrameworkPropertyMetadataOptions.AffectsRender,
     (d, e) => OnChanged(d, e, AffectedPart.Range)));

        /// <summary>
        /// Covers ticks below OptimalRangeStartValue and the band from ScaleStartAngle to the start
        /// of the optimal range. A change marks Range and Radial, not Scale, so tick colours taken
        /// from it refresh only when something else flags Scale.
        /// </summary>
        public static readonly DependencyProperty BelowOptimalRangeStyleProperty =
 DependencyProperty.Register("BelowOptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new RangeStyle(), FrameworkPropertyMetadataOptions.AffectsRender,
 (d, e) => OnChanged(d, e, AffectedPart.Range | AffectedPart.Radial)));

        /// <summary>
        /// The default of double.MinValue is clamped up to MinValue by UpdateNeedlePosition and
        /// UpdateRadial, so an unset gauge shows its minimum. The needle timer reads this value on
        /// every tick instead of waiting for a render.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(double.MinValue,
            (d, e) => OnChanged(d, e, AffectedPart.CurrentValue)));

        /// <summary>
        /// Semicolon-separated label texts, assigned in order to the major ticks that receive a
        /// label. An empty string means every label shows its numeric value.
        /// </summary>
        public static readonly DependencyProperty CustomLabelListProperty =
            DependencyProperty.Register("CustomLabelList", typeof(string), typeof(CircularGaugeControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Read by HasBackground together with InnerStrokeThickness; the inner ring counts only
        /// when both are above 0.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.Register("InnerRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.BackGround)));

        public static readonly DependencyProperty InnerStrokeThicknessProperty =
            DependencyProperty.Register("InnerStrokeThickness", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d,
            (d, e) => OnChanged(d, e, AffectedPart.BackGround)));

        /// <summary>
        /// Defaults to 10, so with the default Radius of 150, HasBackground treats the outer ring
        /// as present whenever the stroke brush is visible.
        /// </summary>
        public static readonly DependencyProperty OuterStrokeTicknessProperty =
            DependencyProperty.Register("OuterStrokeTickness", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(10d,
            (d, e) => OnChanged(d, e, AffectedPart.BackGround)));

        /// <summary>
        /// A null or fully transparent SolidColorBrush here counts as no fill in HasBackground.
        /// </summary>
        public static readonly DependencyProperty GaugeBackgroundColorProperty =
            DependencyProperty.Register("GaugeBackgroundColor", typeof(Brush), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent),
            (d, e) => OnChanged(d, e, AffectedPart.BackGround)));

        public static readonly DependencyProperty GaugeStrokeColorProperty =
            DependencyProperty.Register("GaugeStrokeColor", typeof(Brush), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent),
            (d, e) => OnChanged(d, e, AffectedPart.BackGround)));

        /// <summary>
        /// Flags Needle, so the next render snaps the needle to the current value without easing.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(null,
            (d, e) => OnChanged(d, e, AffectedPart.Needle)));

        /// <summary>
        /// RefreshScaleInternal uses this as the value step between consecutive major ticks. With
        /// MinValue 0, MaxValue 100 and 20 here, majors land at 0, 20, 40, 60, 80 and 100. A value
        /// of zero draws no ticks at all.
        /// </summary>
        public static readonly DependencyProperty MajorDivisionsCountProperty =
            DependencyProperty.Register("MajorDivisionsCount", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Only every Nth major tick gets a label, counting from the first. Values below 1 are
        /// treated as 1, so every major is labelled.
        /// </summary>
        public static readonly DependencyProperty MajorDivisionsLabelSkipProperty =
            DependencyProperty.Register("MajorDivisionsLabelSkip", typeof(int), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Distance from the centre at which major tick rectangles are placed.
        /// </summary>
        public static readonly DependencyProperty MajorScaleRadiusProperty =
            DependencyProperty.Register("MajorScaleRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Used unless the range style for the tick's value has EnableMajorColor set.
        /// </summary>
        public static readonly DependencyProperty MajorTickColorProperty =
            DependencyProperty.Register("MajorTickColor", typeof(Color), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// The default Size is 0 by 0, so major ticks draw nothing visible until a size is set.
        /// </summary>
        public static readonly DependencyProperty MajorTickSizeProperty =
            DependencyProperty.Register("MajorTickSize", typeof(Size), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new Size(), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// When MinValue equals MaxValue, RefreshScaleInternal draws nothing, while the needle code
        /// guards its division with a floor of 0.01.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range | AffectedPart.Radial)));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range | AffectedPart.Radial)));

        /// <summary>
        /// Number of minor ticks spaced evenly between two majors. It is a double and the loop runs
        /// while the index is below it, so 2.5 gives 3 minor ticks.
        /// </summary>
        public static readonly DependencyProperty MinorDivisionsCountProperty =
            DependencyProperty.Register("MinorDivisionsCount", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        public static readonly DependencyProperty MinorScaleRadiusProperty =
            DependencyProperty.Register("MinorScaleRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Used unless the range style for the tick's value has EnableMinorColor set.
        /// </summary>
        public static readonly DependencyProperty MinorTickColorProperty =
            DependencyProperty.Register("MinorTickColor", typeof(Color), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Defaults to 0 by 0, like MajorTickSize.
        /// </summary>
        public static readonly DependencyProperty MinorTickSizeProperty =
            DependencyProperty.Register("MinorTickSize", typeof(Size), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new Size(), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// A tick whose value equals this end value is styled as above-optimal.
        /// </summary>
        public static readonly DependencyProperty OptimalRangeEndValueProperty =
            DependencyProperty.Register("OptimalRangeEndValue", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range)));

        public static readonly DependencyProperty OptimalRangeStartValueProperty =
            DependencyProperty.Register("OptimalRangeStartValue", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Range)));

        /// <summary>
        /// Flags PointerCap, which OnRender only clears, and it has no AffectsRender option.
        /// </summary>
        public static readonly DependencyProperty PointerCapRadiusProperty =
            DependencyProperty.Register("PointerCapRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d,
            (d, e) => OnChanged(d, e, AffectedPart.PointerCap)));

        /// <summary>
        /// OnRender sets PointerPosition to half of this value on every render pass.
        /// </summary>
        public static readonly DependencyProperty PointerLengthProperty =
            DependencyProperty.Register("PointerLength", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Pointer)));

        public static readonly DependencyProperty PointerOffsetProperty =
            DependencyProperty.Register("PointerOffset", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Pointer)));

        /// <summary>
        /// Has no change callback. OnRender overwrites it at the start of every pass, so a value
        /// set from outside lasts only until the next render.
        /// </summary>
        public static readonly DependencyProperty PointerPositionProperty =
            DependencyProperty.Register("PointerPosition", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This metadata overload takes only a callback, so the default is 0. The callback passes
        /// AffectedPart.None, which raises no event and adds no flag.
        /// </summary>
        public static readonly DependencyProperty PointerThicknessProperty =
            DependencyProperty.Register("PointerThickness", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(
            (d, e) => OnChanged(d, e, AffectedPart.None)));

        /// <summary>
        /// A colour with alpha 0 makes UpdateRadial hide the radial arc.
        /// </summary>
        public static readonly DependencyProperty RadialGaugeColorProperty =
            DependencyProperty.Register("RadialGaugeColor", typeof(Color), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(Colors.Yellow, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Radial)));

        /// <summary>
        /// Inner radius of the radial arc; the arc extends outward by RadialGaugeThickness.
        /// </summary>
        public static readonly DependencyProperty RadialGaugeRadiusProperty =
            DependencyProperty.Register("RadialGaugeRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(20d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Radial)));

        /// <summary>
        /// Added to ScaleStartAngle to give the fixed end of the radial arc; the other end follows
        /// the needle.
        /// </summary>
        public static readonly DependencyProperty RadialGaugeStartOffsetProperty =
            DependencyProperty.Register("RadialGaugeStartOffset", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Radial)));

        /// <summary>
        /// A thickness of 0 hides the radial arc.
        /// </summary>
        public static readonly DependencyProperty RadialGaugeThicknessProperty =
            DependencyProperty.Register("RadialGaugeThickness", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(20d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Radial)));

        /// <summary>
        /// Half the side of the square that all geometry is laid out in: GetCircumferencePoint
        /// offsets every point by Radius, and GetBitmap renders a square of 2*Radius. While Radius
        /// is 0, OnRender skips all part updates and leaves the flags pending.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(150d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Range | AffectedPart.Radial | AffectedPart.BackGround | AffectedPart.Glass)));

        /// <summary>
        /// Inner radius of the three range bands; RangeIndicatorThickness gives their width.
        /// </summary>
        public static readonly DependencyProperty RangeIndicatorRadiusProperty =
            DependencyProperty.Register("RangeIndicatorRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Range)));

        /// <summary>
        /// A thickness of 0 makes DrawArc return null, so no band is drawn.
        /// </summary>
        public static readonly DependencyProperty RangeIndicatorThicknessProperty =
            DependencyProperty.Register("RangeIndicatorThickness", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Range)));

        /// <summary>
        /// Used for both the glow tick rectangles and the glow label text.
        /// </summary>
        public static readonly DependencyProperty ScaleGlowColorProperty =
            DependencyProperty.Register("ScaleGlowColor", typeof(Color), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Above 0, RefreshScaleInternal draws every tick a second time into glowHost and gives
        /// glowHost a BlurEffect of this radius.
        /// </summary>
        public static readonly DependencyProperty ScaleGlowRadiusProperty =
            DependencyProperty.Register("ScaleGlowRadius", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        public static readonly DependencyProperty ScaleLabelStyleProperty =
            DependencyProperty.Register("ScaleLabelStyle", typeof(ScaleLabelStyle), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(new ScaleLabelStyle(), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// Angle in degrees of MinValue, measured clockwise from the positive x axis because screen
        /// y points down. So 90 is straight down and 270 is straight up.
        /// </summary>
        public static readonly DependencyProperty ScaleStartAngleProperty =
            DependencyProperty.Register("ScaleStartAngle", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Radial)));

        /// <summary>
        /// Angle covered from MinValue to MaxValue. A value of 0 makes CreateTick return without
        /// drawing and stops UpdateRadial from drawing the arc. A negative sweep runs the scale
        /// counter-clockwise.
        /// </summary>
        public static readonly DependencyProperty ScaleSweepAngleProperty =
            DependencyProperty.Register("ScaleSweepAngle", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale | AffectedPart.Radial)));
        public static readonly DependencyProperty ShowDialGlassProperty =
            DependencyProperty.Register("ShowDialGlass", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(false,
            (d, e) => OnChanged(d, e, AffectedPart.Glass)));

        public static readonly DependencyProperty ShowNeedleProperty =
            DependencyProperty.Register("ShowNeedle", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(true,
            (d, e) => OnChanged(d, e, AffectedPart.Needle)));

        /// <summary>
        /// Turning this off hides the radial arc Path rather than removing it.
        /// </summary>
        public static readonly DependencyProperty ShowRadialGaugeProperty =
            DependencyProperty.Register("ShowRadialGauge", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Radial)));

        /// <summary>
        /// When set, each label is turned to its tick angle plus 90, so its text runs along the
        /// tangent. Otherwise labels are turned only by LabelRotationAngleOffset.
        /// </summary>
        public static readonly DependencyProperty LabelRotationEnabledProperty =
            DependencyProperty.Register("LabelRotationEnabled", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        public static readonly DependencyProperty LabelRotationAngleOffsetProperty =
            DependencyProperty.Register("LabelRotationAngleOffset", typeof(double), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));

        /// <summary>
        /// When set, RefreshScaleInternal flattens the tick and glow hosts into bitmaps after
        /// building them.
        /// </summary>
        public static readonly DependencyProperty OptimizeRenderProperty =
            DependencyProperty.Register("OptimizeRender", typeof(bool), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => OnChanged(d, e, AffectedPart.Scale)));
        #endregion Parts
        #region Renderers
        /// <summary>
        /// Runs the pending redraw work before the base render. The scale rebuild runs first and
        /// also redraws the radial arc and snaps the needle; the range band comes second. Each
        /// branch clears its flag, so a later render does nothing unless OnChanged sets the flag
        /// again.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Recomputed on every pass so PointerPosition always tracks PointerLength.
            PointerPosition = PointerLength / 2;
            // Leaving early keeps every pending flag, so the work runs on the first render after
            // Radius becomes non-zero.
            if (Radius == 0)
            {
                base.OnRender(drawingContext);
                return;
            }
            // A scale rebuild clears and refills ticksHost and glowHost, then draws the arc at the
            // target angle and snaps the needle there, so the needle jumps instead of easing after
            // a scale change.
            if ((CurrentAffectedPart & AffectedPart.Scale) > 0)
            {
                RefreshScaleInternal();
                UpdateRadial();
                CurrentAffectedPart &= ~AffectedPart.Scale;
                UpdateNeedlePosition(false);
            }
            // DrawRangeIndicator clears and redraws all three bands in optimalHost.
            if ((CurrentAffectedPart & AffectedPart.Range) > 0)
            {
                DrawRangeIndicator();
                CurrentAffectedPart &= ~AffectedPart.Range;
                UpdateNeedlePosition(false);
            }
            // UpdateRadial() draws the arc at the target angle directly. If the needle is still
            // easing, the next timer tick that moves it redraws the arc at the needle's angle.
            if ((CurrentAffectedPart & AffectedPart.Radial) > 0)
            {
                UpdateRadial();
                CurrentAffectedPart &= ~AffectedPart.Radial;
            }
            if ((CurrentAffectedPart & AffectedPart.Needle) > 0)
            {
                UpdateNeedlePosition(false);
                CurrentAffectedPart &= ~AffectedPart.Needle;
            }
            // The PointerCap, Glass, HideArcs and BackGround flags are only cleared below; this
            // method draws nothing for them.
            if ((CurrentAffectedPart & AffectedPart.PointerCap) > 0)
            {
                CurrentAffectedPart &= ~AffectedPart.PointerCap;
            }
            if ((CurrentAffectedPart & AffectedPart.Glass) > 0)
            {
                CurrentAffectedPart &= ~AffectedPart.Glass;
            }
            if ((CurrentAffectedPart & AffectedPart.HideArcs) > 0)
            {
                CurrentAffectedPart &= ~AffectedPart.HideArcs;
            }
            if ((CurrentAffectedPart & AffectedPart.BackGround) > 0)
            {
                CurrentAffectedPart &= ~AffectedPart.BackGround;
            }
            base.OnRender(drawingContext);
        }
        #endregion
        #region Attributes



        #region Public Event Handlers
        /// <summary>
        /// Enables the needle timer so Needle_Tick runs every 15 ms and steps the needle toward
        /// CurrentValue. The change args are not read.
        /// </summary>
        public virtual void OnCurrentValueChanged(DependencyPropertyChangedEventArgs e)
        {
            needleTimer.IsEnabled = true;
        }
        #endregion
        #endregion Attributes


        #region Methods
        /// <summary>
        /// The CLR properties below only wrap GetValue and SetValue. Bindings, styles and
        /// animations set the dependency properties directly, so logic placed in one of these
        /// setters would be bypassed by them.
        /// </summary>
        public RangeStyle OptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(OptimalRangeStyleProperty); }
            set { SetValue(OptimalRangeStyleProperty, value); }
        }
        public RangeStyle AboveOptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(AboveOptimalRangeStyleProperty); }
            set { SetValue(AboveOptimalRangeStyleProperty, value); }
        }
        public bool IsWeb
        {
            get { return (bool)GetValue(IsWebProperty); }
            set { SetValue(IsWebProperty, value); }
        }
        public AlternateScaleLabelStyle AlternateScaleLabelStyle
        {
            get { return (AlternateScaleLabelStyle)GetValue(AlternateScaleLabelStyleProperty); }
            set { SetValue(AlternateScaleLabelStyleProperty, value); }
        }
        public RangeStyle BelowOptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(BelowOptimalRangeStyleProperty); }
            set { SetValue(BelowOptimalRangeStyleProperty, value); }
        }
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }
        public string CustomLabelList
        {
            get { return (string)GetValue(CustomLabelListProperty); }
            set { SetValue(CustomLabelListProperty, value); }
        }
        public Brush GaugeBackgroundColor
        {
            get { return (Brush)GetValue(GaugeBackgroundColorProperty); }
            set { SetValue(GaugeBackgroundColorProperty, value); }
        }
        public Brush GaugeStrokeColor
        {
            get { return (Brush)GetValue(GaugeStrokeColorProperty); }
            set { SetValue(GaugeStrokeColorProperty, value); }
        }
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }
        public double InnerStrokeThickness
        {
            set { SetValue(InnerStrokeThicknessProperty, value); }
            get { return (double)GetValue(InnerStrokeThicknessProperty); }
        }
        public double MajorDivisionsCount
        {
            get { return (double)GetValue(MajorDivisionsCountProperty); }
            set { SetValue(MajorDivisionsCountProperty, value); }
        }
        public int MajorDivisionsLabelSkip
        {
            get { return (int)GetValue(MajorDivisionsLabelSkipProperty); }
            set { SetValue(MajorDivisionsLabelSkipProperty, value); }
        }
        public double MajorScaleRadius
        {
            get { return (double)GetValue(MajorScaleRadiusProperty); }
            set { SetValue(MajorScaleRadiusProperty, value); }
        }
        public Color MajorTickColor
        {
            get { return (Color)GetValue(MajorTickColorProperty); }
            set { SetValue(MajorTickColorProperty, value); }
        }
        public Size MajorTickSize
        {
            get { return (Size)GetValue(MajorTickSizeProperty); }
            set { SetValue(MajorTickSizeProperty, value); }
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public double MinorDivisionsCount
        {
            get { return (double)GetValue(MinorDivisionsCountProperty); }
            set { SetValue(MinorDivisionsCountProperty, value); }
        }
        public double MinorScaleRadius
        {
            get { return (double)GetValue(MinorScaleRadiusProperty); }
            set { SetValue(MinorScaleRadiusProperty, value); }
        }
        public Color MinorTickColor
        {
            get { return (Color)GetValue(MinorTickColorProperty); }
            set { SetValue(MinorTickColorProperty, value); }
        }
        public Size MinorTickSize
        {
            get { return (Size)GetValue(MinorTickSizeProperty); }
            set { SetValue(MinorTickSizeProperty, value); }
        }
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public double OptimalRangeEndValue
        {
            get { return (double)GetValue(OptimalRangeEndValueProperty); }
            set { SetValue(OptimalRangeEndValueProperty, value); }
        }
        public double OptimalRangeStartValue
        {
            get { return (double)GetValue(OptimalRangeStartValueProperty); }
            set { SetValue(OptimalRangeStartValueProperty, value); }
        }
        public double OuterStrokeTickness
        {
            set { SetValue(OuterStrokeTicknessProperty, value); }
            get { return (double)GetValue(OuterStrokeTicknessProperty); }

        }
        public double PointerCapRadius
        {
            get { return (double)GetValue(PointerCapRadiusProperty); }
            set { SetValue(PointerCapRadiusProperty, value); }
        }
        public double PointerLength
        {
            get { return (double)GetValue(PointerLengthProperty); }
            set { 
                    SetValue(PointerLengthProperty, value);
            }
        }
        public double PointerOffset
        {
            get { return (double)GetValue(PointerOffsetProperty); }
            set { SetValue(PointerOffsetProperty, value); }
        }
        public double PointerPosition
        {
            get { return (double)GetValue(PointerPositionProperty); }
            set { SetValue(PointerPositionProperty, value); }
        }
        public double PointerThickness
        {
            get { return (double)GetValue(PointerThicknessProperty); }
            set { SetValue(PointerThicknessProperty, value); }
        }
        public Color RadialGaugeColor
        {
            get { return (Color)GetValue(RadialGaugeColorProperty); }
            set { SetValue(RadialGaugeColorProperty, value); }
        }
        public double RadialGaugeRadius
        {
            get { return (double)GetValue(RadialGaugeRadiusProperty); }
            set { SetValue(RadialGaugeRadiusProperty, value); }
        }
        public double RadialGaugeStartOffset
        {
            get { return (double)GetValue(RadialGaugeStartOffsetProperty); }
            set { SetValue(RadialGaugeStartOffsetProperty, value); }
        }
        public double RadialGaugeThickness
        {
            get { return (double)GetValue(RadialGaugeThicknessProperty); }
            set { SetValue(RadialGaugeThicknessProperty, value); }
        }
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { 
                    SetValue(RadiusProperty, value);
            }
        }
        public double RangeIndicatorRadius
        {
            get { return (double)GetValue(RangeIndicatorRadiusProperty); }
            set { SetValue(RangeIndicatorRadiusProperty, value); }
        }
        public double RangeIndicatorThickness
        {
            get { return (double)GetValue(RangeIndicatorThicknessProperty); }
            set { SetValue(RangeIndicatorThicknessProperty, value); }
        }
        public Color ScaleGlowColor
        {
            get { return (Color)GetValue(ScaleGlowColorProperty); }
            set { SetValue(ScaleGlowColorProperty, value); }
        }
        public double ScaleGlowRadius
        {
            get { return (double)GetValue(ScaleGlowRadiusProperty); }
            set { SetValue(ScaleGlowRadiusProperty, value); }
        }
        public ScaleLabelStyle ScaleLabelStyle
        {
            get { return (ScaleLabelStyle)GetValue(ScaleLabelStyleProperty); }
            set { SetValue(ScaleLabelStyleProperty, value); }
        }
        public double ScaleStartAngle
        {
            get { return (double)GetValue(ScaleStartAngleProperty); }
            set { SetValue(ScaleStartAngleProperty, value); }
        }
        public double ScaleSweepAngle
        {
            get { return (double)GetValue(ScaleSweepAngleProperty); }
            set { SetValue(ScaleSweepAngleProperty, value); }
        }
        public bool ShowDialGlass
        {
            get { return (bool)GetValue(ShowDialGlassProperty); }
            set { SetValue(ShowDialGlassProperty, value); }
        }
        public bool ShowNeedle
        {
            get { return (bool)GetValue(ShowNeedleProperty); }
            set { SetValue(ShowNeedleProperty, value); }
        }
        public bool ShowRadialGauge
        {
            get { return (bool)GetValue(ShowRadialGaugeProperty); }
            set { SetValue(ShowRadialGaugeProperty, value); }
        }
        public bool LabelRotationEnabled
        {
            get { return (bool)GetValue(LabelRotationEnabledProperty); }
            set { SetValue(LabelRotationEnabledProperty, value); }
        }
        public double LabelRotationAngleOffset
        {
            get { return (double)GetValue(LabelRotationAngleOffsetProperty); }
            set { SetValue(LabelRotationAngleOffsetProperty, value); }
        }
        public bool OptimizeRender
        {
            get { return (bool)GetValue(OptimizeRenderProperty); }
            set { SetValue(OptimizeRenderProperty, value); }
        }
        #endregion Methods
        #region ControlTemplateCode
        /// <summary>
        /// Set once OnApplyTemplate has run.
        /// </summary>
        private bool templateApplied = false;
        /// <summary>
        /// Holds the Path most recently created by DrawSegment, whichever arc that was; every call
        /// overwrites it.
        /// </summary>
        private Path rangeIndicator;

        /// <summary>
        /// -9999 is a sentinel meaning the needle has not been positioned yet. Afterwards it holds
        /// the angle in degrees last applied to the needle, which lags the target while the needle
        /// is easing.
        /// </summary>
        private double lastNeedleAngle = -9999;

        /// <summary>
        /// Template Grids filled by the drawing code: glowHost and ticksHost by
        /// RefreshScaleInternal, optimalHost by DrawRangeIndicator, and radialHost by the first
        /// radial arc.
        /// </summary>
        private Grid glowHost;
        public Grid backGroundHost;
        private Grid optimalHost;
        private Grid radialHost;
        private Grid ticksHost;

        private Path pointer;
        /// <summary>
        /// Created once and afterwards updated in place by UpdateRadial, so radialHost keeps a
        /// single arc.
        /// </summary>
        private Path radialArc;
        public Path glassEffect;
        /// <summary>
        /// Fetched by the name PointerImage and rotated by AnimatePointer2 to the same angle as
        /// pointer.
        /// </summary>
        private UIElement pointer2;
        private Ellipse pointerCap;

        /// <summary>
        /// Bitmaps produced when OptimizeRender is on; each is the Source of the Image that
        /// replaces the children of its host.
        /// </summary>
        public BitmapSource ticksHostImage;
        public BitmapSource glowHostImage;

        /// <summary>
        /// Part names shared by the TemplatePart attributes and the GetTemplateChild lookups;
        /// HostName names the range-band Grid.
        /// </summary>
        public const string BackgroundHostPartName = "BackgroundHost";
        public const string HostName = "OptimalHost";
        public const string LayoutRootPartName = "LayoutRoot";
        public const string PointerPartName = "Pointer";
        public const string GlassPartName = "GlassEffect";
        public const string RadialHostPartName = "RadialHost";
        public const string RangeIndicatorLightTemplateName = "RangeIndicatorLight";
        public const string PointerCapTemplateName = "PointerCap";
        public const string TicksHostPartName = "TicksHost";
        public const string GlowHostPartName = "GlowHost";

        /// <summary>
        /// Replaced in the constructor by a timer with Normal priority.
        /// </summary>
        private DispatcherTimer needleTimer = new DispatcherTimer();
        /// <summary>
        /// Starts the needle timer immediately, before any template exists. AnimatePointer and
        /// AnimatePointer2 check their parts for null before using them.
        /// </summary>
        public CircularGaugeControl()
            : base()
        {
            needleTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
            // 15 ms gives about 66 ticks per second. With the 6 degree cap per step in
            // UpdateNeedlePosition, the needle turns at most about 400 degrees per second.
            needleTimer.Interval = TimeSpan.FromMilliseconds(15);
            // WeakEventManager holds the gauge weakly, so this Tick subscription alone does not
            // keep the gauge alive.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(needleTimer, "Tick", this.Needle_Tick);
            needleTimer.IsEnabled = true;
        }

        /// <summary>
        /// Caches the template parts in fields that the drawing methods read, although
        /// RefreshScaleInternal re-fetches ticksHost and glowHost itself.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            templateApplied = true;

            backGroundHost = GetTemplateChild(BackgroundHostPartName) as Grid;
            ticksHost = GetTemplateChild(TicksHostPartName) as Grid;
            glowHost = GetTemplateChild(GlowHostPartName) as Grid;
            radialHost = GetTemplateChild(RadialHostPartName) as Grid;
            optimalHost = GetTemplateChild(HostName) as Grid;
            pointer = GetTemplateChild(PointerPartName) as Path;
            glassEffect = GetTemplateChild(GlassPartName) as Path;
            pointer2 = GetTemplateChild("PointerImage") as UIElement;
            pointerCap = GetTemplateChild(PointerCapTemplateName) as Ellipse;

            // Lifts the needle image and cap above every generated child. Ticks use Z 99 and
            // labels use 100, so 100001 and 100002 stay on top, with the cap above the image.
            Panel.SetZIndex(pointer2, 100001);
            Panel.SetZIndex(pointerCap, 100002);
        }

        //Constant CurrentValue checking for value change
        private void Needle_Tick(object sender, EventArgs e)
        {
            // Each tick animates one step. Once the needle sits on its target the step is zero and
            // nothing is redrawn, so idle ticks do little work.
            UpdateNeedlePosition(true);
        }
        
        /// <summary>
        /// Maps CurrentValue to an angle and either moves the needle one eased step toward it
        /// (animate) or jumps straight there. It redraws the radial arc at the same angle, so arc
        /// and needle stay together.
        /// </summary>
        private void UpdateNeedlePosition(bool animate = true)
        {
            double cv = (double)CurrentValue;
            double min = MinValue;
            double max = MaxValue;

            // Values outside the scale pin the needle at the nearer end.
            if (cv > max)
            {
                cv = max;
            }
            else if (cv < min)
            {
                cv = min;
            }

            // With ScaleStartAngle 135, ScaleSweepAngle 270, MinValue 0, MaxValue 100 and
            // CurrentValue 50, this is 135 + 270 * 50 / 100 = 270, straight up. The 0.01 floor
            // avoids dividing by zero when MinValue equals MaxValue; the clamp has then set cv to
            // MinValue, so the angle is ScaleStartAngle.
            double posang = ScaleStartAngle + ScaleSweepAngle * (cv - min) / Math.Max(0.01, (max - min));
            double newang = 0;
            if (animate)
            {
                // On the first animated call the needle is placed 1 degree short of the target, so
                // it settles in two ticks instead of sweeping from an arbitrary angle. The 0.7
                // minimum step brings it to 0.3 short, and the next 0.7 step would overshoot, so
                // it is snapped onto the target.
                if (lastNeedleAngle == -9999)
                {
                    lastNeedleAngle = posang - 1;
                }
                double diff = posang - lastNeedleAngle;
                // Step size grows with the square of the remaining distance and keeps its sign. At
                // 40 degrees away it is (40/4)^2 = 100, capped at 6; at 8 away it is 4; at 2 away
                // it is 0.25. The cap applies from about 9.8 degrees out, so long moves run at
                // constant speed and slow down only near the target.
                double mov = Math.Max(Math.Min(6, Math.Pow(diff / 4, 2) * Math.Sign(diff)), -6);

                // Small steps are raised to 0.7 degrees so the final approach does not crawl. A
                // diff of exactly 0 leaves mov at 0, because Math.Sign returns 0.
                double minmove = 0.700;
                if (mov < 0 && mov > -minmove)
                {
                    mov = -minmove;
                }
                if (mov > 0 && mov < minmove)
                {
                    mov = minmove;
                }

                var moveFactor = mov;
                newang = lastNeedleAngle + moveFactor;
                // If the step would reach or pass the target in either direction, the needle stops
                // exactly on it, so the minimum step can never make it oscillate. With diff 0 both
                // tests hold and newang equals posang.
                if (lastNeedleAngle <= posang && (newang >= posang))
                {
                    newang = posang;
                }
                else if (lastNeedleAngle >= posang && (newang <= posang))
                {
                    newang = posang;
                }
            }
            else
            {
                newang = posang;
            }
            // Redraws only when the angle changed, except that a non-animated call always redraws;
            // OnRender relies on this after rebuilding the scale.
            if (lastNeedleAngle != newang || !animate)
            {
                UpdateRadial(newang);
                AnimatePointer(newang);
                AnimatePointer2(newang);
            }
            lastNeedleAngle = newang;
        }
        /// <summary>
        /// Computes the target angle the same way as UpdateNeedlePosition and draws the radial arc
        /// there, without touching the needle or lastNeedleAngle.
        /// </summary>
        public void UpdateRadial()
        {
            double cv = CurrentValue;
            if (cv > MaxValue)
            {
                cv = MaxValue;
            }
            else if (cv < MinValue)
            {
                cv = MinValue;
            }
            double posang = ScaleStartAngle + ScaleSweepAngle * (cv - MinValue) / Math.Max(0.01, (MaxValue - MinValue));
            UpdateRadial(posang);
        }
        private void AnimatePointer(double newcurrentvalueAngle)
        {
            // Rotates the pointer path by writing the angle into the first child of its
            // RenderTransform, so the template must give the pointer a TransformGroup whose first
            // child is a RotateTransform. Any exception, such as one from a different transform
            // layout or a frozen transform, is swallowed and the pointer simply does not turn.
            if (pointer != null)
            {
                try
                {
                    var tg = pointer.RenderTransform as TransformGroup;
                    var tr = tg.Children[0] as RotateTransform;
                    tr.Angle = newcurrentvalueAngle;
                }
                catch
                {
                }
            }
        }
        private void AnimatePointer2(double newcurrentvalueAngle)
        {

            // Applies the same rotation rule as AnimatePointer to the PointerImage element, so
            // both needles share one angle.
            if (pointer2 != null)
            {
                try
                {
                    var tg = pointer2.RenderTransform as TransformGroup;
                    var tr = tg.Children[0] as RotateTransform;
                    tr.Angle = newcurrentvalueAngle;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Refresh Radial if required
        /// </summary>
        private void UpdateRadial(double newcurrentvalueAngle)
        {
            // The arc is hidden, not removed, when the radial gauge is off, has zero thickness or
            // has a fully transparent colour. The Path stays in radialHost, so the update branch
            // below can make it visible again.
            if (!ShowRadialGauge || RadialGaugeThickness == 0 || RadialGaugeColor.A == 0)
            {
                if (radialArc != null)
                {
                    radialArc.Visibility = Visibility.Hidden;
                    return;
                }
                else
                {
                    return;
                }
            }
            // A zero sweep skips drawing and leaves the arc as it was. The arc spans from
            // ScaleStartAngle + RadialGaugeStartOffset to the needle angle; DrawArc orders the two
            // ends, so the needle can sit on either side of the start.
            if (ShowRadialGauge && ScaleSweepAngle != 0)
            {
                // The first draw creates the Path and adds it to radialHost. If DrawArc returns
                // null because both ends coincide, radialArc stays null and creation is tried
                // again on the next call.
                if (radialArc == null)
                {
                    radialArc = DrawArc(radialHost, ScaleStartAngle + RadialGaugeStartOffset, newcurrentvalueAngle, RadialGaugeRadius, RadialGaugeThickness, RadialGaugeColor);
                }
                else
                {
                    // Later draws build a detached Path (host null) and copy its geometry and
                    // brushes onto the existing one, so radialHost does not gain a new child on
                    // every timer tick.
                    var _arc = DrawArc(null, ScaleStartAngle + RadialGaugeStartOffset, newcurrentvalueAngle, RadialGaugeRadius, RadialGaugeThickness, RadialGaugeColor);
                    if (_arc == null)
                    {
                        // A null arc means the needle sits exactly on the arc's start angle, so
                        // there is nothing to show.
                        radialArc.Visibility = Visibility.Hidden;
                        return;
                    }
                    radialArc.Visibility = Visibility.Visible;
                    radialArc.Data = _arc.Data;
                    radialArc.Fill = _arc.Fill;
                    radialArc.Stroke = _arc.Stroke;
                }
            }
        }
        /// <summary>
        /// Create a tick in the Scale
        /// </summary>
        /// <param name="value"></param>
        /// <param name="customText"></param>
        /// <param name="blurRadius"></param>
        /// <param name="tickSize"></param>
        /// <param name="tickColor"></param>
        /// <param name="thickRadius"></param>
        /// <param name="appendtickLabel"></param>
        /// <param name="labelStyle"></param>
        /// <param name="textColor"></param>
        private void CreateTick(double value, string customText, double blurRadius, Size tickSize, Color tickColor, double thickRadius, bool appendtickLabel, ScaleLabelStyle labelStyle, System.Windows.Media.Color textColor)
        {
            // exit if sweep angle not defined
            if (ScaleSweepAngle == 0)
            {
                // With no sweep, every tick would share one angle, so nothing is drawn.
                return;
            }

            // Calculate ticks angle
            double _angle = ScaleStartAngle + ScaleSweepAngle * (value - MinValue) / (MaxValue - MinValue);

            // create tick
            Rectangle _rec = new Rectangle();
            // The tick is a rectangle centred in the host Grid. It is rotated about its own centre
            // by the tick angle, then moved from the centre out to thickRadius along that angle,
            // so its Width runs along the radius. The angle divides by MaxValue - MinValue with no
            // floor; RefreshScaleInternal returns before calling here when the two are equal.
            // Example: start 135, sweep 270, range 0 to 100 and value 25 give 202.5 degrees.
            _rec.Height = tickSize.Height;
            _rec.Width = tickSize.Width;

            _rec.Fill = new SolidColorBrush(tickColor);
            // An origin of (0.5, 0.5) makes the tick and label rotate about their own centres
            // rather than their top-left corners.
            Point relativePoint = new Point(0.5, 0.5);
            _rec.RenderTransformOrigin = relativePoint;
            _rec.HorizontalAlignment = HorizontalAlignment.Center;
            _rec.VerticalAlignment = VerticalAlignment.Center;

            // _tg rotates then translates the tick, and _tgrotation rotates then translates the
            // label. A TransformGroup applies its children in order, so each element turns in
            // place before moving out.
            TransformGroup _tg = new TransformGroup();
            TransformGroup _tgrotation = new TransformGroup();

            RotateTransform _rt = new RotateTransform();
            RotateTransform _rotationnormal = new RotateTransform();
            //compute angle in radians and move tick horizontally along it
            double rad = _angle * Math.PI / 180;


            _rt.Angle = _angle;

            if (LabelRotationEnabled)
            {
                // Adding 90 turns the text to run along the tangent: at 270 degrees (top of the
                // dial) the label gets 360 and reads upright.
                _rotationnormal.Angle = (_angle + 90); // 0 angle for horizontal
            }
            // The offset applies whether or not rotation is enabled, so with rotation off every
            // label is turned by exactly LabelRotationAngleOffset.
            _rotationnormal.Angle = _rotationnormal.Angle + LabelRotationAngleOffset;

            //SetRotationAngles
            _tg.Children.Add(_rt);
            // _tt places the tick on its radius and _ttsc places the label on
            // labelStyle.ScaleLabelRadius; both follow the tick angle.
            TranslateTransform _tt = new TranslateTransform();
            TranslateTransform _ttsc = new TranslateTransform();
            //set x, y values with trancating otherwise you can get gaps in the major tick lines on MinorTickOnly mode
            _tt.X = (int)((thickRadius) * Math.Cos(rad));
            // The cast truncates toward zero, so 99.7 becomes 99 and -99.7 becomes -99.
            _tt.Y = (int)((thickRadius) * Math.Sin(rad));

            _ttsc.X = (int)(labelStyle.ScaleLabelRadius * Math.Cos(rad));
            _ttsc.Y = (int)(labelStyle.ScaleLabelRadius * Math.Sin(rad));
            
            // The TextBlock is always created but is configured and added to the host only when
            // appendtickLabel is true.
            TextBlock _tb = new TextBlock();

            if (appendtickLabel)
            {
                if (labelStyle.ScaleLabelFont != null)
                {
                    _tb.FontFamily = labelStyle.ScaleLabelFont;
                }
                // A null customText falls back to the value formatted in the current culture. An
                // empty entry from the custom list is not null, so it gives an empty label.
                _tb.Text = customText == null ? value.ToString() : customText;
                // Font sizes below 1 are raised to 1.
                _tb.FontSize = Math.Max(1, labelStyle.ScaleLabelFontSize);
                _tb.FontStyle = labelStyle.ScaleLabelFontStyle;
                _tb.FontWeight = labelStyle.ScaleLabelFontWeight;
                // In the glow pass the text takes ScaleGlowColor, so the blurred copy matches the
                // glow ticks.
                _tb.Foreground = blurRadius > 0 ? new SolidColorBrush(ScaleGlowColor) : new SolidColorBrush(textColor);
                _tb.TextAlignment = TextAlignment.Center;
                _tb.VerticalAlignment = VerticalAlignment.Center;
                _tb.HorizontalAlignment = HorizontalAlignment.Center;
                // Measuring with unlimited space gives the text's natural size. The label box is
                // then at least ScaleLabelSize in each dimension, so short labels still get a
                // fixed footprint centred on their point.
                _tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Size _sz = new Size(_tb.DesiredSize.Width, _tb.DesiredSize.Height);
                _tb.Height = Math.Max(_sz.Height, labelStyle.ScaleLabelSize.Height);
                _tb.Width = Math.Max(_sz.Width, labelStyle.ScaleLabelSize.Width);
                // Replaced by _tgrotation below before the label is added to the host.
                _tb.RenderTransform = _rotationnormal;
                _tb.RenderTransformOrigin = relativePoint;
            }
            // The glow pass (blurRadius > 0) draws into glowHost, which later receives the
            // BlurEffect; the regular pass draws into ticksHost.
            var host = blurRadius > 0 ? glowHost : ticksHost;
            _tg.Children.Add(_tt);
            _rec.RenderTransform = _tg;

            // Ticks are inserted at the front with Z 99 and labels are appended with Z 100, so
            // labels stay above every tick in the same host.
            host.Children.Insert(0, _rec);
            Panel.SetZIndex(_rec, 99);
            if (appendtickLabel)
            {
                _tgrotation.Children.Add(_rotationnormal);
                _tgrotation.Children.Add(_ttsc);
                _tb.RenderTransform = _tgrotation;
                host.Children.Add(_tb);
                Panel.SetZIndex(_tb, 100);
            }
        }
        /// <summary>
        /// Builds a ring segment between radius and radius + thickness that spans the two angles,
        /// and returns null for a zero-length or zero-thickness arc. The ends are swapped if
        /// needed, so the segment always runs clockwise from the smaller angle. Example: with
        /// Radius 150, radius 100, thickness 20 and angles 0 and 90, the corners are p1 (270,150),
        /// p2 (250,150), p3 (150,250) and p4 (150,270).
        /// </summary>
        private Path DrawArc(Grid host, double startAngle, double endAngle, double radius, double thickness, Color color)
        {
            if (startAngle == endAngle)
            {
                return null;
            }
            if (startAngle > endAngle)
            {
                var temp = startAngle;
                startAngle = endAngle;
                endAngle = temp;
            }
            if (thickness == 0)
            {
                return null;
            }
            var r1 = radius;
            var r2 = radius + thickness;
            var p1 = GetCircumferencePoint(startAngle, r2);
            var p2 = GetCircumferencePoint(startAngle, r1);
            var p3 = GetCircumferencePoint(endAngle, r1);
            var p4 = GetCircumferencePoint(endAngle, r2);
            // A span over 180 degrees needs the large-arc flag; otherwise ArcSegment would take
            // the short way round between the same end points.
            var reflex = (Math.Abs(endAngle - startAngle) > 180.0) ? true : false;
            // The outer radius is passed as arcradius1 and the inner as arcradius2, matching
            // DrawSegment's use of arcradius2 for the inner arc.
            return DrawSegment(p1, p2, p3, p4, reflex, color, host, r2, r1);
        }
        /// <summary>
        /// Redraws the three range bands from scratch: below-optimal from ScaleStartAngle to the
        /// start of the optimal range, then the optimal range, then above-optimal up to the end of
        /// the sweep. The host is cleared first so that repeated renders do not stack bands.
        /// </summary>
        private void DrawRangeIndicator()
        {
            if (this.optimalHost == null)
            {
                return;
            }
            this.optimalHost.Children.Clear();

            double _maxValue = MaxValue;
            double _minValue = MinValue;
            this.SnapsToDevicePixels = false;
            // Degrees per value unit. With MinValue equal to MaxValue this divides by zero and
            // yields Infinity or NaN rather than throwing.
            var _anglePerUnit = ScaleSweepAngle / (_maxValue - _minValue);
            double _startPadding, _endPadding;
            // The start is the smaller of the two range ends, raised to MinValue; the end is
            // capped at MaxValue.
            var _startValue = Math.Min(OptimalRangeStartValue, OptimalRangeEndValue);
            var _endValue = Math.Min(OptimalRangeEndValue, _maxValue);
            _startValue = Math.Max(_startValue, _minValue);
            // Example: start 135, sweep 270, range 0 to 100 and optimal 60 to 80 give 2.7 degrees
            // per unit and paddings of 162 and 216. The bands then run 135 to 297, 297 to 351 and
            // 351 to 405.
            if (_startValue < 0) { _startPadding = Math.Abs((_startValue - _minValue) * _anglePerUnit); } else { _startPadding = (_startValue - _minValue) * _anglePerUnit; }
            if (_endValue < 0) { _endPadding = Math.Abs((_endValue - _minValue) * _anglePerUnit); } else { _endPadding = (_endValue - _minValue) * _anglePerUnit; }
            var _endAngle = ScaleStartAngle + ScaleSweepAngle;
            var _startArcAngle = ScaleStartAngle + _startPadding;
            var _endArcAngle = ScaleStartAngle + _endPadding;
            // A band whose two angles coincide is skipped because DrawArc returns null. For
            // example, an optimal range starting at MinValue gives no below band.
            DrawArc(optimalHost, _startArcAngle, _endArcAngle, RangeIndicatorRadius, RangeIndicatorThickness, OptimalRangeStyle.RangeColor);
            DrawArc(optimalHost, ScaleStartAngle, _startArcAngle, RangeIndicatorRadius, RangeIndicatorThickness, BelowOptimalRangeStyle.RangeColor);
            DrawArc(optimalHost, _endArcAngle, _endAngle, RangeIndicatorRadius, RangeIndicatorThickness, AboveOptimalRangeStyle.RangeColor);
        }
        /// <summary>
        /// Rebuilds every tick and label from the current properties into ticksHost and glowHost,
        /// and can replace them with bitmaps at the end. It snaps the needle first, and its early
        /// returns leave the hosts either untouched or just cleared.
        /// </summary>
        public void RefreshScaleInternal()
        {
            // Exit if beyond scope
            double _maxValue = MaxValue;
            // Equal MinValue and MaxValue would divide by zero in CreateTick, so the hosts are
            // left as they are.
            if (MinValue == _maxValue)
            {
                return;
            }
            if (templateApplied && ScaleLabelStyle != null)
            {
                var _alt = AlternateScaleLabelStyle;
            }
            UpdateNeedlePosition(false);
            // Fetched again from the template rather than read from the fields, because the
            // non-optimised branch at the end of this method sets ticksHost to null.
            ticksHost = GetTemplateChild(TicksHostPartName) as Grid;
            glowHost = GetTemplateChild(GlowHostPartName) as Grid;

            if (ticksHost == null || glowHost == null)
            {
                return;
            }
            ticksHost.Children.Clear();
            glowHost.Children.Clear();
            // This is the step between majors; zero would make the loop below never advance.
            if (MajorDivisionsCount == 0)
            {
                return;
            }
            var _customLables = (this.CustomLabelList ?? "").Split(';');//if no text specified, itll return array with a length of 1 and its only value being ""
            //clean up redundant empty values
            if (_customLables.Length == 0 || (_customLables.Length == 1 && _customLables[0] == string.Empty))
            {
                _customLables = null;
            }
            // loop to draw major ticks
            var _counter = 0;
            // _labelCounter counts labels actually drawn and indexes the custom list, so custom
            // texts go to labelled majors in order. With a skip of 2 and 'Low;Mid;High', majors 0,
            // 2 and 4 read Low, Mid and High; majors beyond the list show their values.
            var _labelCounter = 0;
            // Starts at MinValue and steps by MajorDivisionsCount while the value is at or below
            // MaxValue; a range of 0 to 100 with step 10 gives 11 majors.
            for (double value = MinValue; value <= _maxValue; value += MajorDivisionsCount)
            {
                // Stops after 501 majors (counter 0 to 500), which also ends the loop for a
                // negative step that would otherwise never reach MaxValue. Returning here skips
                // the blur and bitmap steps at the end.
                if (_counter > 500)
                {
                    return;
                }
                var _appendMajortickLabel = _counter % Math.Max(1, MajorDivisionsLabelSkip) == 0;
                // A value exactly equal to OptimalRangeEndValue counts as above-optimal, and one
                // equal to OptimalRangeStartValue counts as optimal.
                var _currentRange = value >= OptimalRangeEndValue ? AboveOptimalRangeStyle : value >= OptimalRangeStartValue ? OptimalRangeStyle : BelowOptimalRangeStyle;
                // A range style overrides the gauge-wide tick or label colour only when its
                // matching Enable flag is set.
                var _currentMinorTickColor = _currentRange.EnableMinorColor ? _currentRange.MinorTickColor : MinorTickColor;
                var _currentMajorTickColor = _currentRange.EnableMajorColor ? _currentRange.MajorTickColor : MajorTickColor;
                var _currentScaleLabelStyle = (AlternateScaleLabelStyle.Enabled && _labelCounter % 2 == 0) ? AlternateScaleLabelStyle : ScaleLabelStyle;
                var _currentCustomLabel = _customLables != null && _customLables.Length > _labelCounter ? _customLables[_labelCounter] : null;
                var _currentLabelColor = _currentRange.EnableLabelColor ? _currentRange.LabelColor : _currentScaleLabelStyle.ScaleLabelForeground;
                // With a glow radius the same tick is drawn twice: first into glowHost in
                // ScaleGlowColor, then normally into ticksHost.
                if (ScaleGlowRadius > 0)
                {
                    CreateTick(value, _currentCustomLabel, ScaleGlowRadius, MajorTickSize, ScaleGlowColor, MajorScaleRadius, _appendMajortickLabel, _currentScaleLabelStyle, _currentLabelColor); // Glow
                }
                CreateTick(value, _currentCustomLabel, 0, MajorTickSize, _currentMajorTickColor, MajorScaleRadius, _appendMajortickLabel, _currentScaleLabelStyle, _currentLabelColor); // Regular

                if (MinorDivisionsCount > 0)
                {
                    for (var i = 0; i < MinorDivisionsCount; i++)
                    {
                        // Minors split the major step evenly: a step of 10 with 4 minors gives
                        // offsets 2, 4, 6 and 8.
                        var _minorValue = value + MajorDivisionsCount / (MinorDivisionsCount + 1) * (i + 1);
                        _currentRange = _minorValue >= OptimalRangeEndValue ? AboveOptimalRangeStyle : _minorValue >= OptimalRangeStartValue ? OptimalRangeStyle : BelowOptimalRangeStyle;
                        _currentMinorTickColor = _currentRange.EnableMinorColor ? _currentRange.MinorTickColor : MinorTickColor;
                        _currentScaleLabelStyle = (AlternateScaleLabelStyle.Enabled && _labelCounter % 2 == 0) ? AlternateScaleLabelStyle : ScaleLabelStyle;
                        _currentCustomLabel = _customLables != null && _customLables.Length > _labelCounter ? _customLables[_labelCounter] : null;
                        _currentLabelColor = _currentRange.EnableLabelColor ? _currentRange.LabelColor : _currentScaleLabelStyle.ScaleLabelForeground;
                        // Minors beyond MaxValue, such as those after the last major, are skipped.
                        if (_minorValue <= _maxValue)
                        {
                            if (ScaleGlowRadius > 0)
                            {
                                CreateTick(_minorValue, _currentCustomLabel, ScaleGlowRadius, MinorTickSize,
                                ScaleGlowColor, MinorScaleRadius, false, _currentScaleLabelStyle, _currentLabelColor); // Glow
                            }
                            // Minor ticks are always drawn without a label.
                            CreateTick(_minorValue, _currentCustomLabel, 0, MinorTickSize, _currentMinorTickColor, MinorScaleRadius, false, _currentScaleLabelStyle, _currentLabelColor);  // Regular
                        }
                    }
                }

                // The label counter advances only for majors that received a label, which keeps
                // the custom list and the alternate style in step with the visible labels.
                if (_appendMajortickLabel)
                {
                    _labelCounter++;
                }
                _counter++;
            }
            if (ScaleGlowRadius > 0)
            {
                // Only glowHost is blurred, so the sharp ticks in ticksHost appear over a soft
                // halo of the same shapes.
                glowHost.Effect = new BlurEffect() { Radius = ScaleGlowRadius };
            }
            else
            {
                glowHost.Effect = null;
            }

            // Each host is flattened into one frozen bitmap shown by a single Image, replacing its
            // many Rectangle and TextBlock elements with one element. GetBitmap returns null for a
            // zero-sized host, which leaves an Image with no Source.
            if (OptimizeRender)
            {
                var rt = GetBitmap(ticksHost);
                ticksHostImage = rt;
                ticksHost.Children.Clear();
                ticksHost.Children.Add(new System.Windows.Controls.Image() { Source = rt });
                if (glowHost.Children.Count > 0)
                {
                    var rt1 = GetBitmap(glowHost);
                    glowHostImage = rt1;
                    glowHost.Children.Clear();
                    glowHost.Children.Add(new System.Windows.Controls.Image() { Source = rt1 });
                }
                else
                {
                    glowHost.Children.Clear();
                    glowHostImage = null;
                }
            }
            else
            {
                // Without optimisation the generated elements stay live. glowHostImage is cleared
                // and ticksHost is set to null, which is why the top of this method re-fetches it.
                glowHostImage = null;
                ticksHost = null;
            }
        }
        /// <summary>
        /// Draw segment for specific code
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="reflexangle"></param>
        /// <param name="clr"></param>
        /// <param name="parent"></param>
        /// <param name="arcradius1"></param>
        /// <param name="arcradius2"></param>
        /// <returns></returns>
        private Path DrawSegment(Point p1, Point p2, Point p3, Point p4, bool reflexangle, Color clr, Grid parent, double arcradius1, double arcradius2)
        {
            // Create the arc.
            var _pc = new PathSegmentCollection()
            {
                new LineSegment() { Point = p2},
                new ArcSegment()
            {
                Size = new Size(arcradius2, arcradius2),
                Point = p3,
                SweepDirection = SweepDirection.Clockwise,
                IsLargeArc = reflexangle,
            },
            new LineSegment() { Point = p4},
            new ArcSegment()
            {
                Size = new Size(arcradius1, arcradius1),
                Point = p1,
                SweepDirection = SweepDirection.Counterclockwise,
                IsLargeArc = reflexangle,
            },
            };

            // Create the figure.
            var pg = new PathGeometry()
            {
                Figures = new PathFigureCollection()
            {
                new PathFigure()
                {                    
                    // Traces a closed ring segment: start on the outer circle at p1, draw a line
                    // inward to p2, go clockwise along the inner circle to p3, draw a line outward
                    // to p4, then go counter-clockwise along the outer circle back to p1.
                    IsClosed = true,
                    StartPoint = p1,
                	Segments = _pc
                }
            }
            };

            // Return the result.
            var strokeClr = clr == Colors.Transparent ? clr : Colors.White;
            // Both brushes are frozen, so they can no longer change and WPF does not track them
            // for changes. The fill carries the band colour, and with StrokeThickness 0 no outline
            // is drawn.
            var ssbstroke = new SolidColorBrush(strokeClr);
            ssbstroke.Freeze();
            var ssb = new SolidColorBrush(clr);
            ssb.Freeze();
            rangeIndicator = new Path()
            {
                StrokeLineJoin = PenLineJoin.Round,
                Stroke = ssbstroke,
                Fill = ssb,
                StrokeThickness = 0,
                Data = pg,
            };
            rangeIndicator.Tag = "generated";
            // With a null parent the Path is returned unattached, which UpdateRadial uses when it
            // only needs the geometry and brushes.
            if (parent != null)
            {
                parent.Children.Add(rangeIndicator);
            }
            return rangeIndicator;
        }

        /// <summary>
        /// Returns false only when the background brush is null or a fully transparent
        /// SolidColorBrush, and in addition either the stroke brush is a fully transparent
        /// SolidColorBrush or neither ring has both a positive thickness and a positive radius. A
        /// background brush of another type, such as a gradient, always gives true. Example:
        /// transparent background, opaque stroke, OuterStrokeTickness 10 and Radius 150 give true.
        /// </summary>
        public bool HasBackground()
        {
            if ((GaugeBackgroundColor == null || (GaugeBackgroundColor is SolidColorBrush && ((SolidColorBrush)GaugeBackgroundColor).Color.A == 0)) &&
                ((GaugeStrokeColor is SolidColorBrush && ((SolidColorBrush)GaugeStrokeColor).Color.A == 0)
                || (!(InnerStrokeThickness > 0 && InnerRadius > 0) && !(OuterStrokeTickness > 0 && Radius > 0))))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks the part up again on every call instead of returning the backGroundHost field. It
        /// returns null before a template is applied or when the template has no Grid by that name.
        /// </summary>
        public FrameworkElement GetBackGroundHost()
        {
            return GetTemplateChild(BackgroundHostPartName) as Grid;
        }

        /// <summary>
        /// Lays the element out in a square of 2*Radius and renders it at 96 DPI in Pbgra32. The
        /// parameter hides the ticksHost field and is also used for glowHost. ActualWidth and
        /// ActualHeight come from the Arrange call, and a zero size returns null instead of
        /// creating a bitmap with a zero dimension.
        /// </summary>
        public RenderTargetBitmap GetBitmap(FrameworkElement ticksHost)
        {
            ticksHost.Arrange(new Rect(new Size(Radius * 2, Radius * 2)));
            ticksHost.Measure(new Size(Radius * 2, Radius * 2));
            if (ticksHost.ActualWidth == 0 || ticksHost.ActualHeight == 0)
            {
                return null;
            }
            // Sizes are truncated to whole pixels; with Radius 150 and a host that fills its
            // arranged rectangle, this is 300 by 300.
            RenderTargetBitmap rt = new RenderTargetBitmap((int)ticksHost.ActualWidth, (int)ticksHost.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rt.Render(ticksHost);
            // Frozen so the bitmap can no longer change and can be read from other threads.
            rt.Freeze();
            return rt;
        }
        /// <summary>
        /// Converts an angle and a radius to a point in the square of 2*Radius whose centre is
        /// (Radius, Radius). Because y grows downward, 90 degrees lies below the centre: with
        /// Radius 150, angle 90 and radius 100, the point is (150, 250).
        /// </summary>
        private Point GetCircumferencePoint(double angle, double radius)
        {
            double angleinRadians = angle * Math.PI / 180.0;
            double x = Radius + radius * Math.Cos(angleinRadians);
            double y = Radius + radius * Math.Sin(angleinRadians);
            return new Point(x, y);
        }

        #endregion
    }
}
