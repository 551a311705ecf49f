/*
 * Applies the rotation, rounded-corner clipping and blur of the drawable item held in its
 * DataContext to the content it hosts. The constructor binds its dependency properties to that
 * DataContext, and blur is bound through CurrentItem. When those values change, the change
 * callbacks rebuild the control's RenderTransform, OpacityMask and Effect. OnApplyTemplate applies
 * the mask and blur once when the template is set. The mask brush is built once and reused, but a
 * new blur effect is made each time blur is switched on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Child content given in XAML is assigned to InnerContent.
    /// </summary>
    [ContentProperty("InnerContent")]
    public class ControlHost : Control
    {


        public static readonly DependencyProperty CurrentItemProperty;
        public static readonly DependencyProperty EnableOpacityMaskProperty;
        public static readonly DependencyProperty InnerContentProperty;
        public static readonly DependencyProperty RotationProperty;
        public static readonly DependencyProperty EnableBlurProperty;

        static ControlHost()
        {
            CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DrawableItem), typeof(ControlHost));
            // The default is true, so the mask is on until the UseRadius binding resolves to
            // something else.
            EnableOpacityMaskProperty = DependencyProperty.Register("EnableOpacityMask", typeof(bool), typeof(ControlHost),new PropertyMetadata(true,maskChanged));
            InnerContentProperty = DependencyProperty.Register("InnerContent", typeof(object), typeof(ControlHost));
            RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(ControlHost),new PropertyMetadata(0.0,rotationChanged));
            EnableBlurProperty= DependencyProperty.Register("EnableBlur", typeof(bool), typeof(ControlHost), new PropertyMetadata(false, enableBlurChanged));
            // WPF looks up the default theme style keyed on this type, and the visual template
            // comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlHost),new FrameworkPropertyMetadata(typeof(ControlHost)));
        }
        public bool EnableBlur
        {
            get { return (bool)GetValue(EnableBlurProperty); }
            set { SetValue(EnableBlurProperty, value); }
        }

        public SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DrawableItem CurrentItem
        {
            get { return (SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DrawableItem)GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }
        public bool EnableOpacityMask
        {
            get { return (bool)GetValue(EnableOpacityMaskProperty); }
            set { SetValue(EnableOpacityMaskProperty, value); }
        }
        public object InnerContent
        {
            get { return GetValue(InnerContentProperty); }
            set { SetValue(InnerContentProperty, value); }
        }

        /// <summary>
        /// Mask is built by UpdateMask the first time the mask is turned on. It is kept when the
        /// mask is turned off, so turning it on again reuses the same brush.
        /// </summary>
        public VisualBrush Mask
        {
            get;private set;
        } 
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }


        /// <summary>
        /// One transform instance is reused. rotationChanged only attaches or detaches it and
        /// updates its angle.
        /// </summary>
        public RotateTransform RotationTransform { get; }

        public ControlHost()
        {
            RotationTransform = new RotateTransform() { CenterX = 0.5,CenterY=0.5};
            // Source is the control itself, so the path is resolved against this control's own
            // DataContext. OneWay means the item drives the control and never the reverse.
            System.Windows.Data.Binding rotationBinding = new System.Windows.Data.Binding("DataContext.Rotation");
            rotationBinding.Source = this;
            rotationBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, RotationProperty, rotationBinding);

            System.Windows.Data.Binding currentItemBinding = new System.Windows.Data.Binding("DataContext");
            currentItemBinding.Source = this;
            currentItemBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, CurrentItemProperty, currentItemBinding);

            System.Windows.Data.Binding enableMaskBinding = new System.Windows.Data.Binding("DataContext.BorderStyle.UseRadius");
            enableMaskBinding.Source = this;
            enableMaskBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, EnableOpacityMaskProperty, enableMaskBinding);
            
            // This binding goes through CurrentItem rather than DataContext. CurrentItem is itself
            // bound to DataContext, so the two chain together.
            System.Windows.Data.Binding enableBlurBinding = new System.Windows.Data.Binding("CurrentItem.EnableBlur");
            enableBlurBinding.Source = this;
            enableBlurBinding.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, EnableBlurProperty, enableBlurBinding);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Change callbacks do not fire when a bound value equals the default, such as UseRadius
        /// being true. Calling the updates here makes sure the mask and blur are applied at least
        /// once.
        /// </summary>
        public override void OnApplyTemplate()
        {
            UpdateMask();
            UpdateBlur();
        }


        /// <summary>
        /// These callbacks are registered only on ControlHost properties, so d is a ControlHost.
        /// </summary>
        static void maskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlHost).UpdateMask();

        }
        static void enableBlurChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlHost).UpdateBlur();
        }
        static void rotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // For example, a new value of 30 attaches RotationTransform and sets its angle to 30.
            // A value of 0 removes the transform entirely, so unrotated items carry no
            // RenderTransform.
            if ((double)e.NewValue != 0)
            {
                (d as ControlHost).RenderTransform = (d as ControlHost).RotationTransform;
                (d as ControlHost).RotationTransform.Angle = (double)e.NewValue;
            }
            else
                (d as ControlHost).RenderTransform = null;
        }

        void UpdateMask()
        {
            if(EnableOpacityMask)
            {
                if (Mask == null)
                {
                    // Only the mask's alpha matters: pixels are opaque inside the rounded
                    // rectangle and transparent outside its corners.
                    var border = new Border() { Background = Brushes.Black, BorderBrush = Brushes.Black };
                    // These bindings follow CurrentItem's corner radius, border thickness and
                    // size, so later edits reshape the mask without rebuilding the brush.
                    border.SetBinding(Border.CornerRadiusProperty, new Binding("CurrentItem.BorderStyle.CornerRadius") { Source = this });
                    border.SetBinding(Border.BorderThicknessProperty,new Binding("CurrentItem.BorderStyle.Border") { Source= this });
                    border.SetBinding(Border.WidthProperty, new Binding("CurrentItem.Width") { Source = this });
                    border.SetBinding(Border.HeightProperty, new Binding("CurrentItem.Height") { Source = this });
                    Mask = new VisualBrush(border);
                }
                OpacityMask = Mask;
            }
            else
            {
                this.OpacityMask = null;
            }
        }

        void UpdateBlur()
        {
            if(this.EnableBlur)
            {
                // A new effect is created each time blur is turned on. Its radius stays bound to
                // CurrentItem.BlurRadius, so radius changes take effect without recreating the
                // effect.
                var blur = new System.Windows.Media.Effects.BlurEffect();                
                System.Windows.Data.Binding blurRadiusBind = new System.Windows.Data.Binding("CurrentItem.BlurRadius");
                blurRadiusBind.Source = this;
                BindingOperations.SetBinding(blur, System.Windows.Media.Effects.BlurEffect.RadiusProperty, blurRadiusBind);
                Effect = blur;
            }
            else
            {
                // Clearing Effect drops the old blur instance, which is why the next enable builds
                // a fresh one.
                this.Effect = null;
            }
        }
    }
}
