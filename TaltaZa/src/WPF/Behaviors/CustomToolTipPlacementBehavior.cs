using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using TaltaZa.WPF.Enums;

namespace TaltaZa.WPF.Behaviors
{
    /// <summary>
    /// Places the tooltip it is attached to through a custom placement callback; derived
    /// behaviours compute the candidate positions from the two placement properties.
    /// </summary>
    public abstract class CustomToolTipPlacementBehavior : Behavior<ToolTip>
    {
        public static readonly DependencyProperty HorizontalPlacementProperty =
            DependencyProperty.Register("HorizontalPlacement", typeof(HorizontalPlacement), typeof(CustomToolTipPlacementBehavior), new PropertyMetadata(HorizontalPlacement.Center));

        public static readonly DependencyProperty VerticalPlacementProperty =
            DependencyProperty.Register("VerticalPlacement", typeof(VerticalPlacement), typeof(CustomToolTipPlacementBehavior), new PropertyMetadata(VerticalPlacement.Top));

        public HorizontalPlacement HorizontalPlacement
        {
            get { return (HorizontalPlacement)GetValue(HorizontalPlacementProperty); }
            set { SetValue(HorizontalPlacementProperty, value); }
        }

        public VerticalPlacement VerticalPlacement
        {
            get { return (VerticalPlacement)GetValue(VerticalPlacementProperty); }
            set { SetValue(VerticalPlacementProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The callback is used only when Placement is Custom.
            AssociatedObject.Placement = PlacementMode.Custom;
            AssociatedObject.CustomPopupPlacementCallback = CalculatePopupPlacement;
        }

        protected override void OnDetaching()
        {
            // Cleared so the tooltip no longer calls into a detached behaviour; Placement stays
            // Custom.
            AssociatedObject.CustomPopupPlacementCallback = null;
            base.OnDetaching();
        }

        /// <summary>
        /// Arguments are the sizes and offset WPF passes to a custom placement callback; returned
        /// placements are tried in order.
        /// </summary>
        protected abstract CustomPopupPlacement[] CalculatePopupPlacement(Size popupSize, Size targetSize, Point offset);
    }
}
