/*
 * Defines templated WPF controls for the motion plugin's help and effect UI. MotionTooltip expects
 * its template to contain a button named "tooltipButton", and clicking it opens a dialog. If
 * HelpRtf is set, its value is used as a key into the help resources and the RTF stored there is
 * shown; otherwise TooltipContent is shown as the dialog content. MotionTooltipExponent keeps all
 * of that behaviour but uses its own default style. MotionEffectInOutScalingBlock holds an in and
 * an out content object and registers both as its logical children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Motion.ThemesControls
{
    /// <summary>
    /// Templated control with two object-valued slots, InContent and OutContent, plus a
    /// ShowStandardTips flag that defaults to true and is only read through the style.
    /// </summary>
    class MotionEffectInOutScalingBlock : Control
    {
        public static readonly DependencyProperty ShowStandardTipsProperty =
            DependencyProperty.Register("ShowStandardTips", typeof(bool), typeof(MotionEffectInOutScalingBlock), new PropertyMetadata(true));

        /// <summary>
        /// Both content properties share OnContentChanged, so replacing either one updates the
        /// control's logical children.
        /// </summary>
        public static readonly DependencyProperty InContentProperty =
            DependencyProperty.Register("InContent", typeof(object), typeof(MotionEffectInOutScalingBlock), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty OutContentProperty =
            DependencyProperty.Register("OutContent", typeof(object), typeof(MotionEffectInOutScalingBlock), new PropertyMetadata(null, OnContentChanged));

        /// <summary>
        /// Makes WPF look up the default style keyed by this type instead of the one for Control,
        /// so the theme's template applies.
        /// </summary>
        static MotionEffectInOutScalingBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MotionEffectInOutScalingBlock), new FrameworkPropertyMetadata(typeof(MotionEffectInOutScalingBlock)));
        }

        public bool ShowStandardTips
        {
            get => (bool)GetValue(ShowStandardTipsProperty);
            set => SetValue(ShowStandardTipsProperty, value);
        }

        public object InContent
        {
            get => GetValue(InContentProperty);
            set => SetValue(InContentProperty, value);
        }
        public object OutContent
        {
            get => GetValue(OutContentProperty);
            set => SetValue(OutContentProperty, value);
        }

        /// <summary>
        /// The old object is removed before the new one is added, and OnContentChanged runs only
        /// when a value actually changes. Without the removal, a replaced object would stay
        /// registered as a logical child.
        /// </summary>
        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MotionEffectInOutScalingBlock control = (MotionEffectInOutScalingBlock)d;
            if (e.OldValue != null)
            {
                control.RemoveLogicalChild(e.OldValue);
            }
            control.AddLogicalChild(e.NewValue);
        }

        /// <summary>
        /// Yields the base children first, then InContent and OutContent when they are non-null.
        /// This must list the same objects that OnContentChanged added, because WPF walks this
        /// enumerator to build the logical tree.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                var baseEnumerator = base.LogicalChildren;
                // The base enumerator may be null; the null-conditional with "?? false" treats
                // that case as having no children.
                while (baseEnumerator?.MoveNext() ?? false)
                {
                    yield return baseEnumerator.Current;
                }

                if (InContent != null)
                {
                    yield return InContent;
                }
                if (OutContent != null)
                {
                    yield return OutContent;
                }
            }
        }
    }

    /// <summary>
    /// Adds no behaviour; it only changes the style key so that a separate template can be given
    /// for exponent help.
    /// </summary>
    public class MotionTooltipExponent : MotionTooltip
    {
        static MotionTooltipExponent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MotionTooltipExponent), new FrameworkPropertyMetadata(typeof(MotionTooltipExponent)));
        }
    }

    /// <summary>
    /// XAML child content placed inside the element is assigned to TooltipContent.
    /// </summary>
    [ContentProperty("TooltipContent")]
    public class MotionTooltip : Control
    {

        public static readonly DependencyProperty HelpRtfProperty =
            DependencyProperty.Register("HelpRtf", typeof(string), typeof(MotionTooltip),
                new PropertyMetadata(null));

        public static readonly DependencyProperty TooltipContentProperty =
            DependencyProperty.Register("TooltipContent", typeof(object), typeof(MotionTooltip),
                new PropertyMetadata(null));

        static MotionTooltip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MotionTooltip), new FrameworkPropertyMetadata(typeof(MotionTooltip)));
        }

        public string HelpRtf
        {
            get => (string)GetValue(HelpRtfProperty);
            set => SetValue(HelpRtfProperty, value);
        }
        public object TooltipContent
        {
            get => GetValue(TooltipContentProperty);
            set => SetValue(TooltipContentProperty, value);
        }

        /// <summary>
        /// The applied template must contain a Button named "tooltipButton"; its Click is wired to
        /// open the help dialog.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var button = GetTemplateChild("tooltipButton") as System.Windows.Controls.Button;
            button.Click += Button_Click;
        }

        /// <summary>
        /// HelpRtf wins when both HelpRtf and TooltipContent are set. Each click builds a new
        /// SHDialogContentBase and awaits the dialog.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (HelpRtf != null)
            {
                await ShowRTF(this, HelpRtf);
            }
            else
            {
                await new SimHub.Plugins.UI.SHDialogContentBase() { Content = TooltipContent }.ShowDialogWindowAsync(this);
            }
        }

        /// <summary>
        /// Internal static, so other code in the assembly can show a help resource for any owner
        /// element. The rich text box is capped at 800 by 700, scrolls vertically only when needed,
        /// and has no border and a transparent background.
        /// </summary>
        internal static async System.Threading.Tasks.Task ShowRTF(FrameworkElement owner, string helpRtf)
        {
            var helpControl = new System.Windows.Controls.RichTextBox();
            helpControl.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            helpControl.MaxWidth = 800;
            helpControl.MaxHeight = 700;
            helpControl.BorderThickness = new Thickness(0);
            helpControl.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            helpControl.Opacity = 0.9;
            helpControl.Margin = new Thickness(10);
            // The range covers the whole empty document, so loading into it fills the box with the
            // resource's content.
            var textRange = new System.Windows.Documents.TextRange(helpControl.Document.ContentStart, helpControl.Document.ContentEnd);
            // helpRtf is a resource name, not RTF text. The string from Ressources.Help is turned
            // into bytes with Encoding.Default, and those bytes are parsed as RTF.
            using (var ms = new System.IO.MemoryStream(System.Text.Encoding.Default.GetBytes(Ressources.Help.ResourceManager.GetString(helpRtf))))
            {
                textRange.Load(ms, System.Windows.DataFormats.Rtf);
                ms.Close();
            }
            await new SimHub.Plugins.UI.SHDialogContentBase() { Content = helpControl }.ShowDialogWindowAsync(owner);
        }
    }
}
