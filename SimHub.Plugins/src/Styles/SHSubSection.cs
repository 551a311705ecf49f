/*
 * A content control with an extra Title that may hold any object, not only text. The title is made
 * a logical child of the control, and the control takes its default style from a theme style keyed
 * by its own type.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles
{
    [ContentProperty(nameof(Content))]
    public class SHSubSection : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                nameof(Title),
                typeof(object),
                typeof(SHSubSection),
                new PropertyMetadata(null, OnChildChanged));

        static SHSubSection()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHSubSection),
                new FrameworkPropertyMetadata(typeof(SHSubSection)));
        }

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }


        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHSubSection)d).OnChildChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Moves logical parenthood from the old title to the new one. Nulls are skipped, so
        /// setting Title to null only detaches the previous value.
        /// </summary>
        protected virtual void OnChildChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);

            if (newContent != null)
                AddLogicalChild(newContent);
        }
    }
}
