/*
 * A gain slider control with a title, an optional left icon, and two optional content slots on the
 * right. Gain binds two-way by default, so a plain binding in markup writes slider changes back to
 * its source. The three object-typed slots share one change callback that moves each value into
 * this control's logical tree. The LogicalChildren override reports the same three values, so
 * their content takes part in logical-tree lookups such as resources and inherited properties.
 */
namespace SimHub.Plugins.Motion.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MainGainSlider : UserControl
    {
        public static readonly DependencyProperty GainProperty =
            DependencyProperty.Register(nameof(Gain), typeof(double), typeof(MainGainSlider),new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty GainTitleProperty =
            DependencyProperty.Register(nameof(GainTitle), typeof(string), typeof(MainGainSlider), new PropertyMetadata(""));

        public static readonly DependencyProperty RightTitleProperty =
            DependencyProperty.Register(nameof(RightTitle), typeof(object), typeof(MainGainSlider), new PropertyMetadata(null, OnLogicalContentChanged));

        public static readonly DependencyProperty LeftIconProperty =
            DependencyProperty.Register(nameof(LeftIcon), typeof(object), typeof(MainGainSlider), new PropertyMetadata(null, OnLogicalContentChanged));

        public static readonly DependencyProperty RightContentProperty =
            DependencyProperty.Register(nameof(RightContent), typeof(object), typeof(MainGainSlider), new PropertyMetadata(null, OnLogicalContentChanged));

        public MainGainSlider()
        {
            InitializeComponent();
        }

        public double Gain
        {
            get { return (double)GetValue(GainProperty); }
            set { SetValue(GainProperty, value); }
        }

        public string GainTitle
        {
            get { return (string)GetValue(GainTitleProperty); }
            set { SetValue(GainTitleProperty, value); }
        }

        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public object RightTitle
        {
            get { return GetValue(RightTitleProperty); }
            set { SetValue(RightTitleProperty, value); }
        }

        public object LeftIcon
        {
            get { return GetValue(LeftIconProperty); }
            set { SetValue(LeftIconProperty, value); }
        }

        public object RightContent
        {
            get { return GetValue(RightContentProperty); }
            set { SetValue(RightContentProperty, value); }
        }

        #region Logical Tree
        private static void OnLogicalContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainGainSlider).OnContentPropertyChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// The old value is removed before the new one is added, so replacing content never leaves
        /// both as logical children. A null value on either side is skipped.
        /// </summary>
        protected virtual void OnContentPropertyChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);

            if (newContent != null)
                AddLogicalChild(newContent);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                // The order here (right content, left icon, right title) only affects enumeration
                // order. Each non-null slot appears once, matching what the change callback added.
                if (RightContent != null)
                    yield return RightContent;
                if (LeftIcon != null)
                    yield return LeftIcon;
                if (RightTitle != null)
                    yield return RightTitle;
            }
        }

        #endregion Logical Tree 
    }
}
