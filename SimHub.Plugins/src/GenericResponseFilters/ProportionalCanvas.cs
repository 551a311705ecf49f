/*
 * Lays out child elements on a WPF panel whose four attached offsets, Left, Top, Right and Bottom,
 * are registered once in the static constructor with NaN defaults and a check against infinity.
 * Each Set call stores a value on the child element, and the shared change callback tells that
 * child's parent canvas to arrange again, as does any resize of the canvas itself. Measuring gives
 * every child unlimited room and reports a zero desired size for the panel, so the panel's size
 * comes from its container.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.GenericResponseFilters
{
    /// <summary>
    /// ProportionalCanvas.cs
    /// <para>
    /// A Canvas (https://msdn.microsoft.com/library/system.windows.controls.canvas.aspx)
    /// that supports expressing positional coordinates in percentages.
    /// </para>
    /// </summary>
    public class ProportionalCanvas : Panel
    {
        /// <summary>
        /// Each offset is a fraction or percentage of the canvas size rather than pixels; NaN means
        /// unset.
        /// </summary>
        public static readonly DependencyProperty LeftProperty;
        /// <summary>
        /// Top, Right and Bottom follow the same rules as Left: one double per child, NaN until it
        /// is set.
        /// </summary>
        public static readonly DependencyProperty TopProperty;
        public static readonly DependencyProperty RightProperty;
        public static readonly DependencyProperty BottomProperty;

        /// <summary>
        /// NaN is accepted as the "unset" default; only infinities fail validation.
        /// </summary>
        internal static bool IsDoubleFiniteOrNaN(object o)
        {
            // The unboxing cast expects a double, matching the registered type. Example: NaN and
            // 0.5 return true, while double.PositiveInfinity returns false, so WPF rejects that
            // value with an exception when it is set.
            return !double.IsInfinity((double)(o));
        }

        static ProportionalCanvas()
        {
            // All four properties share one metadata shape: default NaN, the same change callback
            // and the same validator, so a change to any of them leads to the same re-arrange of
            // the parent.
            LeftProperty = DependencyProperty.RegisterAttached("Left"
                , typeof(double)
                , typeof(ProportionalCanvas)
                , new FrameworkPropertyMetadata(double.NaN
                , new PropertyChangedCallback(OnPositioningChanged))
                , new ValidateValueCallback(IsDoubleFiniteOrNaN));
            TopProperty = DependencyProperty.RegisterAttached("Top"
                , typeof(double)
                , typeof(ProportionalCanvas)
                , new FrameworkPropertyMetadata(double.NaN
                , new PropertyChangedCallback(OnPositioningChanged))
                , new ValidateValueCallback(IsDoubleFiniteOrNaN));
            RightProperty = DependencyProperty.RegisterAttached("Right"
                , typeof(double)
                , typeof(ProportionalCanvas)
                , new FrameworkPropertyMetadata(double.NaN
                , new PropertyChangedCallback(OnPositioningChanged))
                , new ValidateValueCallback(IsDoubleFiniteOrNaN));
            BottomProperty = DependencyProperty.RegisterAttached("Bottom"
                , typeof(double)
                , typeof(ProportionalCanvas)
                , new FrameworkPropertyMetadata(double.NaN
                , new PropertyChangedCallback(OnPositioningChanged))
                , new ValidateValueCallback(IsDoubleFiniteOrNaN));
        }

        /// <summary>
        /// Constructor.
        /// <para>
        /// Creates a new instance of <see cref="ProportionalCanvas"/>.
        /// </para>
        /// </summary>
        public ProportionalCanvas()
        {
            // Positions are relative to the canvas size, so every resize has to arrange the
            // children again.
            this.SizeChanged += this.ProportionalCanvas_SizeChanged;
        }

        private void ProportionalCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the arrange pass is invalidated, not measure, because children are always
            // measured without limits and their desired sizes do not depend on the canvas size.
            this.InvalidateArrange();
        }

        /// <summary>
        /// The LengthConverter type converter lets a text value for this property in XAML be parsed
        /// as a length.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        [AttachedPropertyBrowsableForChildren]
        public static double GetLeft(UIElement element)
        {
            // Each getter and setter throws for a null element before it reads or writes the
            // dependency property store.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The unboxing cast matches the registered double type; a child that was never given a
            // value returns the NaN default.
            return (double)element.GetValue(ProportionalCanvas.LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // SetValue runs IsDoubleFiniteOrNaN first, so an infinite length throws here, while a
            // valid value that differs from the old one reaches OnPositioningChanged.
            element.SetValue(ProportionalCanvas.LeftProperty, length);
        }

        [TypeConverter(typeof(LengthConverter))]
        [AttachedPropertyBrowsableForChildren]
        public static double GetTop(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(ProportionalCanvas.TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(ProportionalCanvas.TopProperty, length);
        }

        [TypeConverter(typeof(LengthConverter))]
        [AttachedPropertyBrowsableForChildren]
        public static double GetRight(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(ProportionalCanvas.RightProperty);
        }

        public static void SetRight(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(ProportionalCanvas.RightProperty, length);
        }

        [TypeConverter(typeof(LengthConverter))]
        [AttachedPropertyBrowsableForChildren]
        public static double GetBottom(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(ProportionalCanvas.BottomProperty);
        }

        public static void SetBottom(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(ProportionalCanvas.BottomProperty, length);
        }

        private static void OnPositioningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change on an object that is not a UIElement, or on an element whose visual parent
            // is not a ProportionalCanvas, only stores the value and schedules no layout.
            if (d is UIElement element)
            {
                // Only a direct visual child of a ProportionalCanvas triggers a new layout.
                if (System.Windows.Media.VisualTreeHelper.GetParent(element) is ProportionalCanvas parent)
                {
                    parent.InvalidateArrange();
                }
            }
        }

        protected override Size MeasureOverride(System.Windows.Size constraint)
        {
            // Children are measured with no size limit, so each one reports its natural size.
            Size unlimited = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in this.InternalChildren)
            {
                // The null-conditional call skips any null entry in the children collection.
                child?.Measure(unlimited);
            }
            // The canvas asks for no space itself and takes whatever size its parent gives it.
            return new Size();
        }
    }
}
