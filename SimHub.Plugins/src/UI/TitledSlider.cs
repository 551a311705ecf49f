/*
 * Defines a templated WPF control that pairs a titled slider with a numeric value, an optional
 * checkbox, a reset button and tooltips. Each setting is a dependency property, so XAML styles and
 * bindings can drive it. The static constructor points WPF at a default style keyed by this type,
 * and that style's template supplies all visuals. Once the template is applied, the control hooks
 * the template's reset button, whose click copies ResetValue into Value. Because Value binds
 * two-way by default, that reset flows back to whatever source Value is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.UI
{
    public class TitledSlider : Control
    {
        #region DependencyProperties

        /// <summary>
        /// Each registration's name string must match its CLR wrapper property, since XAML and
        /// bindings resolve the property by this registered name. The metadata value, here a width
        /// of 100, is what readers see until a style, binding or local value sets it.
        /// </summary>
        public static readonly DependencyProperty NumberUpDownWidthProperty =
            DependencyProperty.Register(
            "NumberUpDownWidth",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(100.0)
            );

        public static readonly DependencyProperty InformationTooltipProperty =
            DependencyProperty.Register(
            "InformationTooltip",
            typeof(object),
            typeof(TitledSlider),
            new PropertyMetadata(null)
            );

        /// <summary>
        /// The reset handler reads ResetValue whether or not ShowResetButton is true, so this flag
        /// has an effect only where the template uses it.
        /// </summary>
        public static readonly DependencyProperty ShowResetButtonProperty =
            DependencyProperty.Register(
            "ShowResetButton",
            typeof(bool),
            typeof(TitledSlider),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ResetValueProperty =
            DependencyProperty.Register(
            "ResetValue",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(0.0));

        /// <summary>
        /// InputInterval and TickFrequency both default to 1.0 but are separate values, so changing
        /// one leaves the other at its own setting.
        /// </summary>
        public static readonly DependencyProperty InputIntervalProperty =
            DependencyProperty.Register(
            "InputInterval",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(1.0)
            );

        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register(
            "IsSnapToTickEnabled",
            typeof(bool),
            typeof(TitledSlider),
            new PropertyMetadata(false)
            );

        public static readonly DependencyProperty TickPlacementProperty =
            DependencyProperty.Register(
            "TickPlacement",
            typeof(TickPlacement),
            typeof(TitledSlider),
            new PropertyMetadata(TickPlacement.None)
            );

        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register(
            "TickFrequency",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(1.0)
            );

        public static readonly DependencyProperty RightTitleContentProperty =
            DependencyProperty.Register(
            "RightTitleContent",
            typeof(object),
            typeof(TitledSlider),
            new PropertyMetadata(null)
            );

        /// <summary>
        /// Title defaults to the literal text "Title", so a slider left without a title still shows
        /// that word wherever the template displays it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(TitledSlider),
            new PropertyMetadata("Title")
            );

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
            "Minimum",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(0.0)
            );

        /// <summary>
        /// Minimum and Maximum both default to 0, so the range is empty until a caller sets Maximum
        /// above Minimum; nothing in this class checks their order or clamps Value into the range.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
            "Maximum",
            typeof(double),
            typeof(TitledSlider),
            new PropertyMetadata(0.0)
            );

        /// <summary>
        /// BindsTwoWayByDefault makes a plain binding on Value write changes, including resets,
        /// back to the source without Mode=TwoWay; with ordinary metadata such bindings would be
        /// one-way and edits would not reach the source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(TitledSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public static readonly DependencyProperty TitleTooltipProperty =
            DependencyProperty.Register(
            "TitleTooltip",
            typeof(string),
            typeof(TitledSlider),
            new PropertyMetadata(null)
            );

        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(
            "StringFormat",
            typeof(string),
            typeof(TitledSlider),
            new PropertyMetadata("0")
            );

        /// <summary>
        /// IsChecked defaults to true and, like Value, binds two-way by default, so a bound source
        /// receives checkbox changes without an explicit mode; it keeps its value whether or not
        /// ShowCheckbox is set.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(TitledSlider),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        public static readonly DependencyProperty ReadOnlyValuesProperty =
            DependencyProperty.Register(
            "ReadOnlyValues",
            typeof(bool),
            typeof(TitledSlider),
            new PropertyMetadata(false)
            );

        public static readonly DependencyProperty ShowCheckboxProperty =
            DependencyProperty.Register(
            "ShowCheckbox",
            typeof(bool),
            typeof(TitledSlider),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// Wrappers like this one must do nothing beyond GetValue and SetValue, because XAML
        /// loading and bindings call the dependency property system directly and would skip any
        /// extra logic placed here.
        /// </summary>
        public double NumberUpDownWidth
        {
            get { return (double)GetValue(NumberUpDownWidthProperty); }
            set { SetValue(NumberUpDownWidthProperty, value); }
        }
        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by TitledSlider
        /// instead of the base Control style; without it the control would get no template of its
        /// own and show nothing.
        /// </summary>
        static TitledSlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TitledSlider),
                new FrameworkPropertyMetadata(typeof(TitledSlider)));
        }

        public object InformationTooltip
        {
            get { return GetValue(InformationTooltipProperty); }
            set { SetValue(InformationTooltipProperty, value); }
        }

        /// <summary>
        /// WPF calls this each time a template is applied, after the template's visual tree exists,
        /// so it is the earliest point where named template parts can be found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The lookup relies on the template naming a Button "resetButton"; the handler is
            // attached to whichever button the current template provides.
            var btn = (GetTemplateChild("resetButton") as Button);
            btn.Click += new RoutedEventHandler(ResetButton_Click);
        }

        /// <summary>
        /// Assigning Value goes through SetValue, so the two-way binding pushes the reset value to
        /// the source. With ResetValue 50 and Value at 73, a click sets Value to 50 and the bound
        /// source receives 50.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            this.Value = this.ResetValue;
        }

        public bool ShowResetButton
        {
            get { return (bool)GetValue(ShowResetButtonProperty); }
            set { SetValue(ShowResetButtonProperty, value); }
        }

        public double ResetValue
        {
            get { return (double)GetValue(ResetValueProperty); }
            set { SetValue(ResetValueProperty, value); }
        }

        public double InputInterval
        {
            get { return (double)GetValue(InputIntervalProperty); }
            set { SetValue(InputIntervalProperty, value); }
        }

        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        public TickPlacement TickPlacement
        {
            get { return (TickPlacement)GetValue(TickPlacementProperty); }
            set { SetValue(TickPlacementProperty, value); }
        }

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public object RightTitleContent
        {
            get { return GetValue(RightTitleContentProperty); }
            set { SetValue(RightTitleContentProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string TitleTooltip
        {
            get { return (string)GetValue(TitleTooltipProperty); }
            set { SetValue(TitleTooltipProperty, value); }
        }

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// ReadOnlyValues defaults to false and is only stored here; no code in this class checks
        /// it before Value changes, so the reset handler still writes Value when it is true.
        /// </summary>
        public bool ReadOnlyValues
        {
            get { return (bool)GetValue(ReadOnlyValuesProperty); }
            set { SetValue(ReadOnlyValuesProperty, value); }
        }

        /// <summary>
        /// ShowCheckbox defaults to false and is independent of IsChecked, so hiding the checkbox
        /// does not reset the checked state a binding may depend on.
        /// </summary>
        public bool ShowCheckbox
        {
            get { return (bool)GetValue(ShowCheckboxProperty); }
            set { SetValue(ShowCheckboxProperty, value); }
        }
    }
}
