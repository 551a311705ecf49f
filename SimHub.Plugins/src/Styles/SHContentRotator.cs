/*
 * Rotates its content around its centre to NormalRotation or RotatedRotation, depending on
 * IsRotated. OnApplyTemplate installs a single RotateTransform as the RenderTransform. The Loaded
 * handler snaps that transform to the current state and marks the control initialized. From then
 * on, a change to any of the three properties runs a 200 ms eased animation toward the target
 * angle. Changes made before Loaded are not animated; the snap in Loaded picks them up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.Styles;

public class SHContentRotator : ContentControl {
    public static readonly DependencyProperty IsRotatedProperty =
        DependencyProperty.Register(nameof(IsRotated), typeof(bool), typeof(SHContentRotator),
        new PropertyMetadata(false, OnIsRotatedChanged));

    public static readonly DependencyProperty NormalRotationProperty =
        DependencyProperty.Register(nameof(NormalRotation), typeof(double), typeof(SHContentRotator),
        new PropertyMetadata(0.0, OnIsRotatedChanged));

    /// <summary>
    /// By default the rotated state is a half turn away from the unrotated 0 degrees.
    /// </summary>
    public static readonly DependencyProperty RotatedRotationProperty =
        DependencyProperty.Register(nameof(RotatedRotation), typeof(double), typeof(SHContentRotator),
        new PropertyMetadata(180.0, OnIsRotatedChanged));

    static SHContentRotator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHContentRotator),
                new FrameworkPropertyMetadata(typeof(SHContentRotator)));
    }

    public SHContentRotator() {
        Loaded += SHContentRotator_Loaded;
    }

    public bool IsRotated {
        get => (bool)GetValue(IsRotatedProperty);
        set => SetValue(IsRotatedProperty, value);
    }

    public double NormalRotation {
        get => (double)GetValue(NormalRotationProperty);
        set => SetValue(NormalRotationProperty, value);
    }

    public double RotatedRotation {
        get => (double)GetValue(RotatedRotationProperty);
        set => SetValue(RotatedRotationProperty, value);
    }

    private RotateTransform _rotateTransform;
    private bool _initialized = false;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // The guard keeps one transform across template re-applications, so the current angle and
        // any running animation survive.
        if (_rotateTransform == null)
        {
            _rotateTransform = new RotateTransform(NormalRotation);
            RenderTransform = _rotateTransform;
            // A (0.5, 0.5) origin puts the pivot at the centre, so the content turns in place
            // instead of swinging around its top-left corner.
            RenderTransformOrigin = new Point(0.5, 0.5);
        }
    }

    private void SHContentRotator_Loaded(object sender, RoutedEventArgs e)
    {
        // The flag is set before the snap so that every later property change goes through the
        // animated path.
        _initialized = true;
        // Set final state without animation after everything is loaded
        _rotateTransform.Angle = IsRotated ? RotatedRotation : NormalRotation;
    }

    private static void OnIsRotatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (SHContentRotator)d;
        control.UpdateRotation(control.IsRotated);
    }

    private void UpdateRotation(bool rotated)
    {
        // Before Loaded, or before a template has been applied, changes are ignored here; the snap
        // in Loaded applies the final angle instead.
        if (!_initialized || _rotateTransform == null)
            return;

        var targetAngle = rotated ? RotatedRotation : NormalRotation;

        // Only To is set, so each animation starts from the angle currently on screen; toggling
        // mid-turn reverses smoothly from there.
        var animation = new DoubleAnimation {
            To = targetAngle,
            Duration = TimeSpan.FromMilliseconds(200),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
        };

        // A new BeginAnimation on Angle replaces any animation still running on it.
        _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
    }
}
