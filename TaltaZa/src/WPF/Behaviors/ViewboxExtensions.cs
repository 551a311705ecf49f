/*
 * A Viewbox that limits how far it can enlarge its child by setting its own MaxWidth and MaxHeight
 * to the child's actual size times MaxZoomFactor. The limits are recomputed when the child's size
 * changes, when a child is added or removed, on Loaded, and when MaxZoomFactor changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaltaZa.WPF.Behaviors
{
    public class ViewboxExtensions : Viewbox
    {
        public ViewboxExtensions()
        {
            Loaded += OnViewboxLoaded;

        }
        /// <summary>
        /// Moves the SizeChanged subscription to the new child and recomputes the limits at once.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (visualAdded != null)
            {
                var fe = visualAdded as FrameworkElement;
                if (fe != null)
                {
                    fe.SizeChanged += OnSizeChanged;
                }
            }
            if (visualRemoved != null)
            {
                var fe = visualRemoved as FrameworkElement;
                if (fe != null)
                {
                    fe.SizeChanged -= OnSizeChanged;
                }
            }
            OnSizeChanged(null, null);
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        private static void OnMaxZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewboxExtensions).OnSizeChanged(null, null);
        }

        private void OnViewboxLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var child = (sender as ViewboxExtensions)?.Child as FrameworkElement;
            if (child == null) return;
            child.SizeChanged += OnSizeChanged;
            OnSizeChanged(null, null);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            var fe = Child as FrameworkElement;
            if (fe == null) return;
            // With a 200 by 100 child and a factor of 1.5, the limits become 300 by 150; the
            // default factor of 1.0 keeps the child at its natural size at most. A child not yet
            // laid out has zero actual size, so the limits stay at zero until its next size
            // change.
            MaxWidth = fe.ActualWidth * MaxZoomFactor;
            MaxHeight = fe.ActualHeight * MaxZoomFactor;
        }

        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.Register(
                nameof(MaxZoomFactor), typeof(double), typeof(ViewboxExtensions), new PropertyMetadata(1.0, OnMaxZoomFactorChanged)
                );
        public double MaxZoomFactor { get => (double)GetValue(MaxZoomFactorProperty); set => SetValue(MaxZoomFactorProperty, value); }
    }
}
