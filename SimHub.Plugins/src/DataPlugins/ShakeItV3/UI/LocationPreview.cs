/*
 * Shows which force-feedback placements an effect or group targets by exposing one Visibility
 * dependency property per placement pattern, for a control template to bind to. When the
 * DataContext changes, the control moves its PlacementChanged subscription to the new
 * IPlacementProvider. UpdatePlacements then recomputes every flag at once from the provider's
 * placement list and its IsGroup and IsConditionalGroup flags. Placement flags stay collapsed for
 * groups, which instead switch on GroupVisibility or ConditionnalGroupVisibility. A DataContext
 * that is not an IPlacementProvider leaves the flags at their last values, or at the registered
 * defaults if none were ever computed.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using GameReaderCommon.Enums;

    using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

    public class LocationPreview : Control
    {
        public System.Windows.Visibility ConditionnalGroupVisibility
        {
            get => (System.Windows.Visibility)this.GetValue(ConditionnalGroupVisibilityProperty);
            set => this.SetValue(ConditionnalGroupVisibilityProperty, value);
        }

        /// <summary>
        /// The placement-pattern flags start collapsed while the four corner flags start visible,
        /// so before the first UpdatePlacements all four corners show and nothing else does.
        /// </summary>
        public static readonly DependencyProperty allVisibilityProperty =
            DependencyProperty.Register(
                nameof(allVisibility),
                typeof(Visibility),
                typeof(LocationPreview),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty frontrearVisibilityProperty =
            DependencyProperty.Register(
                nameof(frontrearVisibility),
                typeof(Visibility),
                typeof(LocationPreview),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty frontVisibilityProperty =
        DependencyProperty.Register(
            nameof(frontVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty GroupVisibilityProperty =
           DependencyProperty.Register(
               nameof(GroupVisibility),
               typeof(Visibility),
               typeof(LocationPreview),
               new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ConditionnalGroupVisibilityProperty =
           DependencyProperty.Register(
               nameof(ConditionnalGroupVisibility),
               typeof(Visibility),
               typeof(LocationPreview),
               new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Defaults to true, and UpdatePlacements never writes it, so it only changes when set or
        /// bound from outside.
        /// </summary>
        public static readonly DependencyProperty IsSupportedProperty =
          DependencyProperty.Register(
              nameof(IsSupported),
              typeof(bool),
              typeof(LocationPreview),
              new PropertyMetadata(true));

        public static readonly DependencyProperty leftrightVisibilityProperty =
        DependencyProperty.Register(
            nameof(leftrightVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty quadVisibilityProperty =
        DependencyProperty.Register(
            nameof(quadVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty rearVisibilityProperty =
        DependencyProperty.Register(
            nameof(rearVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visible by default, unlike the pattern flags; UpdatePlacements overwrites all four
        /// corner flags on every run.
        /// </summary>
        public static readonly DependencyProperty frontLeftVisibilityProperty =
        DependencyProperty.Register(
            nameof(frontLeftVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty frontRightVisibilityProperty =
        DependencyProperty.Register(
            nameof(frontRightVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty rearLeftVisibilityProperty =
        DependencyProperty.Register(
            nameof(rearLeftVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty rearRightVisibilityProperty =
        DependencyProperty.Register(
            nameof(rearRightVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty quatDetailsVisibilityProperty =
        DependencyProperty.Register(
            nameof(quatDetailsVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty leftVisibilityProperty =
        DependencyProperty.Register(
            nameof(leftVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty rightVisibilityProperty =
        DependencyProperty.Register(
            nameof(rightVisibility),
            typeof(Visibility),
            typeof(LocationPreview),
            new PropertyMetadata(Visibility.Collapsed));

        static LocationPreview()
        {
            // Points the default style key at this type, so the control's template comes from a
            // style keyed to LocationPreview.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LocationPreview),
                new FrameworkPropertyMetadata(typeof(LocationPreview)));
        }

        public LocationPreview()
        {
            // Subscribing in the constructor means a DataContext assigned or inherited later still
            // triggers the first UpdatePlacements.
            this.DataContextChanged += this.LocationPreview_DataContextChanged;
        }

        public Visibility allVisibility
        {
            get => (Visibility)this.GetValue(allVisibilityProperty);
            set => this.SetValue(allVisibilityProperty, value);
        }

        public Visibility frontrearVisibility
        {
            get => (Visibility)this.GetValue(frontrearVisibilityProperty);
            set => this.SetValue(frontrearVisibilityProperty, value);
        }

        public Visibility frontVisibility
        {
            get => (Visibility)this.GetValue(frontVisibilityProperty);
            set => this.SetValue(frontVisibilityProperty, value);
        }

        public Visibility GroupVisibility
        {
            get => (Visibility)this.GetValue(GroupVisibilityProperty);
            set => this.SetValue(GroupVisibilityProperty, value);
        }

        public bool IsSupported

        {
            get => (bool)this.GetValue(IsSupportedProperty);
            set => this.SetValue(IsSupportedProperty, value);
        }

        public Visibility leftrightVisibility
        {
            get => (Visibility)this.GetValue(leftrightVisibilityProperty);
            set => this.SetValue(leftrightVisibilityProperty, value);
        }

        public Visibility quadVisibility
        {
            get => (Visibility)this.GetValue(quadVisibilityProperty);
            set => this.SetValue(quadVisibilityProperty, value);
        }

        public Visibility rearVisibility
        {
            get => (Visibility)this.GetValue(rearVisibilityProperty);
            set => this.SetValue(rearVisibilityProperty, value);
        }

        public Visibility frontLeftVisibility
        {
            get => (Visibility)this.GetValue(frontLeftVisibilityProperty);
            set => this.SetValue(frontLeftVisibilityProperty, value);
        }

        public Visibility frontRightVisibility
        {
            get => (Visibility)this.GetValue(frontRightVisibilityProperty);
            set => this.SetValue(frontRightVisibilityProperty, value);
        }

        public Visibility rearLeftVisibility
        {
            get => (Visibility)this.GetValue(rearLeftVisibilityProperty);
            set => this.SetValue(rearLeftVisibilityProperty, value);
        }

        public Visibility rearRightVisibility
        {
            get => (Visibility)this.GetValue(rearRightVisibilityProperty);
            set => this.SetValue(rearRightVisibilityProperty, value);
        }

        public Visibility quatDetailsVisibility
        {
            get => (Visibility)this.GetValue(quatDetailsVisibilityProperty);
            set => this.SetValue(quatDetailsVisibilityProperty, value);
        }

        public Visibility leftVisibility
        {
            get => (Visibility)this.GetValue(leftVisibilityProperty);
            set => this.SetValue(leftVisibilityProperty, value);
        }

        public Visibility rightVisibility
        {
            get => (Visibility)this.GetValue(rightVisibilityProperty);
            set => this.SetValue(rightVisibilityProperty, value);
        }

        private void Ecb_PlacementChanged(object sender, System.EventArgs e)
        {
            this.UpdatePlacements(sender as IPlacementProvider);
        }

        private void LocationPreview_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only providers are handled; the handler is removed from the previous DataContext,
            // so only the current provider pushes its placements into this control.
            if (e.OldValue is IPlacementProvider oldEcb)
            {
                oldEcb.PlacementChanged -= this.Ecb_PlacementChanged;
            }

            if (e.NewValue is IPlacementProvider ecb)
            {
                ecb.PlacementChanged += this.Ecb_PlacementChanged;
                // Applies the new provider's placements at once, so the view is correct without
                // waiting for its first PlacementChanged.
                this.UpdatePlacements(ecb);
            }
        }

        private void UpdatePlacements(IPlacementProvider ecb)
        {
            // Materialized once because each flag below scans the list again with Any; an empty
            // list leaves every placement flag and every corner collapsed.
            List<FFBPlacement> placements = ecb.GetPlacements().ToList();

            // Each flag follows the same shape: collapsed for groups, otherwise visible only when
            // its required placements are present and its excluded ones absent. allVisibility
            // needs only FFBPlacement.All.
            this.allVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.All) ? Visibility.Collapsed : Visibility.Visible;
            // Needs both sides: {Left, Right} shows leftrightVisibility, while {Left} alone falls
            // to leftVisibility below.
            this.leftrightVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.Left) || !placements.Any(i => i == FFBPlacement.Right) ? Visibility.Collapsed : Visibility.Visible;
            // Only FrontLeft and RearRight are tested, so any list holding those two, such as all
            // four corners, counts as quad; FrontRight and RearLeft are not required.
            this.quadVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.FrontLeft) || !placements.Any(i => i == FFBPlacement.RearRight) ? Visibility.Collapsed : Visibility.Visible;
            this.frontrearVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.Front) || !placements.Any(i => i == FFBPlacement.Rear) ? Visibility.Collapsed : Visibility.Visible;
            // front, rear and frontrear exclude one another: {Front} shows only frontVisibility,
            // {Rear} only rearVisibility, and {Front, Rear} only frontrearVisibility.
            this.frontVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.Front) || placements.Any(i => i == FFBPlacement.Rear) ? Visibility.Collapsed : Visibility.Visible;
            this.rearVisibility = ecb.IsGroup || placements.Any(i => i == FFBPlacement.Front) || !placements.Any(i => i == FFBPlacement.Rear) ? Visibility.Collapsed : Visibility.Visible;
            // Same exclusion for the sides: leftVisibility needs Left without Right, and
            // rightVisibility needs Right without Left.
            this.leftVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.Left) || placements.Any(i => i == FFBPlacement.Right) ? Visibility.Collapsed : Visibility.Visible;
            this.rightVisibility = ecb.IsGroup || !placements.Any(i => i == FFBPlacement.Right) || placements.Any(i => i == FFBPlacement.Left) ? Visibility.Collapsed : Visibility.Visible;

            // Corner detail appears only for a non-group with exactly one placement; Count
            // includes duplicates, so {FrontLeft, FrontLeft} takes the else branch.
            if (!ecb.IsGroup && placements.Count == 1)
            {
                FFBPlacement placement = placements.First();

                // Cleared first so a single placement that is not a corner, such as All, ends with
                // every corner and quatDetailsVisibility collapsed.
                this.frontLeftVisibility = Visibility.Collapsed;
                this.frontRightVisibility = Visibility.Collapsed;
                this.rearLeftVisibility = Visibility.Collapsed;
                this.rearRightVisibility = Visibility.Collapsed;
                this.quatDetailsVisibility = Visibility.Collapsed;

                // Example: {FrontLeft} shows frontLeftVisibility and quatDetailsVisibility, while
                // quadVisibility stays collapsed because RearRight is absent.
                if (placement == FFBPlacement.FrontLeft)
                {
                    this.frontLeftVisibility = Visibility.Visible;
                    this.quatDetailsVisibility = Visibility.Visible;
                }
                else if (placement == FFBPlacement.FrontRight)
                {
                    this.frontRightVisibility = Visibility.Visible;
                    this.quatDetailsVisibility = Visibility.Visible;
                }
                else if (placement == FFBPlacement.RearLeft)
                {
                    this.rearLeftVisibility = Visibility.Visible;
                    this.quatDetailsVisibility = Visibility.Visible;
                }
                else if (placement == FFBPlacement.RearRight)
                {
                    this.rearRightVisibility = Visibility.Visible;
                    this.quatDetailsVisibility = Visibility.Visible;
                }
            }
            else
            {
                // Groups and multi-placement lists hide all corners, including the four-corner
                // list that shows quadVisibility instead.
                this.frontLeftVisibility = Visibility.Collapsed;
                this.frontRightVisibility = Visibility.Collapsed;
                this.rearLeftVisibility = Visibility.Collapsed;
                this.rearRightVisibility = Visibility.Collapsed;
                this.quatDetailsVisibility = Visibility.Collapsed;
            }

            // IsConditionalGroup is tested first, so a provider reporting both flags shows only
            // the conditional-group indicator; a plain IsGroup shows GroupVisibility, and
            // non-groups hide both.
            if (ecb.IsConditionalGroup)
            {
                this.ConditionnalGroupVisibility = Visibility.Visible;
                this.GroupVisibility = Visibility.Collapsed;
            }
            else if (ecb.IsGroup)
            {
                this.ConditionnalGroupVisibility = Visibility.Collapsed;
                this.GroupVisibility = Visibility.Visible;
            }
            else
            {
                this.ConditionnalGroupVisibility = Visibility.Collapsed;
                this.GroupVisibility = Visibility.Collapsed;
            }
        }
    }
}
