/*
 * Content control with an extra Title slot, a title alignment setting and a cog button whose
 * clicks are re-raised as the CogClicked event. Title values join the logical tree in the same way
 * Content does. The button is taken from the template part named CogButton each time a template is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHSubTitledBox : ContentControl
    {
        /// <summary>
        /// Title alignment, which is Center unless it is set.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignementTitleProperty = DependencyProperty.Register("HorizontalAlignementTitle", typeof(HorizontalAlignment), typeof(SHSubTitledBox), new PropertyMetadata(HorizontalAlignment.Center));
        public HorizontalAlignment HorizontalAlignementTitle
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignementTitleProperty); }
            set { SetValue(HorizontalAlignementTitleProperty, value); }
        }

        /// <summary>
        /// Changes are routed through OnChildChanged so that the logical tree follows the Title
        /// value.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(SHSubTitledBox), new PropertyMetadata(null, OnChildChanged));
        public static readonly DependencyProperty ShowCogProperty = DependencyProperty.Register("ShowCog", typeof(bool), typeof(SHSubTitledBox), new PropertyMetadata(true));

        public bool ShowCog
        {
            get { return (bool)GetValue(ShowCogProperty); }
            set { SetValue(ShowCogProperty, value); }
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHSubTitledBox)d).OnChildChanged(e.OldValue, e.NewValue);
        }
        /// <summary>
        /// Removes the previous Title from the logical tree and adds the new one, so an element
        /// placed in Title gets this control as its logical parent. A null on either side is
        /// skipped. The method is virtual, so derived boxes can extend it.
        /// </summary>
        protected virtual void OnChildChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
            {
                RemoveLogicalChild(oldContent);
            }
            if (newContent != null)
            {
                AddLogicalChild(newContent);
            }
        }
        static SHSubTitledBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSubTitledBox), new FrameworkPropertyMetadata(typeof(SHSubTitledBox)));
        }



        /// <summary>
        /// Hooks the template's CogButton so its Click surfaces as CogClicked on this control, with
        /// this control as the sender.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button CogButton = GetTemplateChild("CogButton") as Button;
            CogButton.Click += SHSubTitledBox_Click; ;
            base.OnApplyTemplate();

        }

        private void SHSubTitledBox_Click(object sender, RoutedEventArgs e)
        {
            CogClicked?.Invoke(this, e);
        }

        public event RoutedEventHandler CogClicked;
    }
}
