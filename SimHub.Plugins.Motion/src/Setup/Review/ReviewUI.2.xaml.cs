/*
 * Dialog content view that exposes a bindable ReviewContent value of any type. InitializeComponent
 * loads the markup half of this partial class.
 */
using System.Windows;
using SimHub.Plugins.Helpers;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Components;

namespace SimHub.Plugins.Motion.Setup.Review
{
    /// <summary>
    /// Interaction logic for ReviewUI.xaml
    /// </summary>
    public partial class ReviewUI : SHDialogContentBase
    {
        public ReviewUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so it supports binding and change notification, with
        /// a default of null.
        /// </summary>
        public static readonly DependencyProperty ReviewContentProperty = DependencyProperty.Register("ReviewContent",
            typeof(object), typeof(ReviewUI), new PropertyMetadata(null));
        public object ReviewContent
        {
            get => GetValue(ReviewContentProperty);
            set => SetValue(ReviewContentProperty, value);
        }
    }
}
