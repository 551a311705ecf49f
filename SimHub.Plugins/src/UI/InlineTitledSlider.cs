/*
 * A WPF control deriving from TitledSlider that only declares extra dependency properties and
 * their CLR wrappers, with all visuals coming from its own default style. The static constructor
 * registers every property with its default value and points DefaultStyleKey at this type. A
 * template that binds to these properties can then hide the slider or number box, show side
 * labels, set label padding, size check boxes and pick a size group name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Adds no behaviour beyond property storage, so any logic tied to these values lives in the
    /// style that targets this type.
    /// </summary>
    public class InlineTitledSlider : TitledSlider

    {
        public static readonly DependencyProperty CheckBoxHeightProperty;

        public static readonly DependencyProperty SharedSizeGroupProperty;
        /// <summary>
        /// Each public static readonly property field is declared without an initializer and
        /// assigned only here, so none of them is null once the type is first used.
        /// </summary>
        static InlineTitledSlider()
        {
            // The default must be a double literal, because WPF rejects a default whose type
            // differs from the registered property type, and an int 20 would fail at registration.
            InlineTitledSlider.CheckBoxHeightProperty = DependencyProperty.Register("CheckBoxHeight", typeof(double), typeof(InlineTitledSlider), new PropertyMetadata(20.0));
            // Every instance starts with the same group name unless a caller sets another.
            InlineTitledSlider.SharedSizeGroupProperty = DependencyProperty.Register("SharedSizeGroup", typeof(string), typeof(InlineTitledSlider), new PropertyMetadata("InlineTitledSlider"));
            InlineTitledSlider.LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(InlineTitledSlider), new PropertyMetadata(new Thickness(0.0)));
            InlineTitledSlider.ShowNumberUpDownProperty = DependencyProperty.Register("ShowNumberUpDown", typeof(bool), typeof(InlineTitledSlider), new PropertyMetadata(true));

            ShowSliderProperty = DependencyProperty.Register(nameof(ShowSlider), typeof(bool), typeof(InlineTitledSlider), new PropertyMetadata(true));
            LeftLabelProperty = DependencyProperty.Register(nameof(LeftLabel), typeof(string), typeof(InlineTitledSlider), new PropertyMetadata(null));
            RightLabelProperty = DependencyProperty.Register(nameof(RightLabel), typeof(string), typeof(InlineTitledSlider), new PropertyMetadata(null));

            // Makes WPF look up the default style keyed by InlineTitledSlider instead of the one
            // inherited from TitledSlider.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InlineTitledSlider), new FrameworkPropertyMetadata(typeof(InlineTitledSlider)));
        }

        public static readonly DependencyProperty LabelPaddingProperty;

        /// <summary>
        /// Bindings and XAML call GetValue and SetValue directly, so code added to these setters
        /// would not run for bound values.
        /// </summary>
        public Thickness LabelPadding
        {
            get
            {
                return (Thickness)GetValue(InlineTitledSlider.LabelPaddingProperty);
            }
            set
            {
                SetValue(InlineTitledSlider.LabelPaddingProperty, value);
            }
        }

        public static readonly DependencyProperty ShowSliderProperty;
        public static readonly DependencyProperty ShowNumberUpDownProperty;
        public bool ShowSlider
        {
            get
            {
                return (bool)GetValue(InlineTitledSlider.ShowSliderProperty);
            }
            set
            {
                SetValue(InlineTitledSlider.ShowSliderProperty, value);
            }
        }
        public bool ShowNumberUpDown
        {
            get
            {
                return (bool)GetValue(InlineTitledSlider.ShowNumberUpDownProperty);
            }
            set
            {
                SetValue(InlineTitledSlider.ShowNumberUpDownProperty, value);
            }
        }

        public static readonly DependencyProperty LeftLabelProperty;
        public static readonly DependencyProperty RightLabelProperty;

        /// <summary>
        /// LeftLabel and RightLabel default to null, so a template shows nothing for them until
        /// they are set.
        /// </summary>
        public string LeftLabel
        {
            get { return (string)GetValue(LeftLabelProperty); }
            set { SetValue(LeftLabelProperty, value); }
        }
        public string RightLabel
        {
            get { return (string)GetValue(RightLabelProperty); }
            set { SetValue(RightLabelProperty, value); }
        }
        public string SharedSizeGroup
        {
            get
            {
                return (string)GetValue(InlineTitledSlider.SharedSizeGroupProperty);
            }
            set
            {
                SetValue(InlineTitledSlider.SharedSizeGroupProperty, value);
            }
        }
        public double CheckBoxHeight
        {
            get
            {
                return (double)GetValue(InlineTitledSlider.CheckBoxHeightProperty);
            }
            set
            {
                SetValue(InlineTitledSlider.CheckBoxHeightProperty, value);
            }
        }
    }
}
