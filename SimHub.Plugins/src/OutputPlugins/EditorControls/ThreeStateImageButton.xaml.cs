/*
 * A Button that handles touch itself. Preview touch-down captures the touch device and marks the
 * button pressed, and preview touch-up clears the pressed state and releases the capture. Both
 * events are marked handled, so later handlers without handledEventsToo do not see them. Touch
 * moves are swallowed the same way, and IsActivated is an extra flag for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.OutputPlugins.EditorControls;

/// <summary>
/// ThreeStateImageButton.xaml 的交互逻辑
/// </summary>
public partial class ThreeStateImageButton : Button
{
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register(nameof(InnerContent), typeof(object), typeof(ThreeStateImageButton), new PropertyMetadata(propertyChangedCallback: null));
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public static readonly DependencyProperty IsActivatedProperty = DependencyProperty.Register(nameof(IsActivated), typeof(bool), typeof(ThreeStateImageButton), new PropertyMetadata(false));

    public ThreeStateImageButton()
    {
        this.InitializeComponent();
        this.TouchDown += this.TouchButton_TouchDown;
        this.TouchMove += this.ThreeStateImageButton_TouchMove;
    }

    private void ThreeStateImageButton_TouchMove(object sender, TouchEventArgs e)
    {
        // Handling the bubbling TouchMove keeps ancestor handlers, such as a scrolling container,
        // from receiving the movement.
        e.Handled = true;
    }

    private void TouchButton_TouchDown(object sender, TouchEventArgs e)
    {
    }

    protected override void OnPreviewTouchDown(TouchEventArgs e)
    {
        // Capturing the device keeps the touch-up event routed to this button even if the finger
        // has moved off it.
        this.CaptureTouch(e.TouchDevice);
        // Because the preview event is marked handled, handlers for the later TouchDown event do
        // not run, including TouchButton_TouchDown.
        e.Handled = true;
        base.OnPreviewTouchDown(e);
        // IsPressed is set after the base call, so the pressed visual state follows touch
        // directly.
        this.IsPressed = true;
    }

    protected override void OnPreviewTouchUp(TouchEventArgs e)
    {
        // Handled here too, so the touch-up does not reach later handlers.
        e.Handled = true;
        base.OnPreviewTouchUp(e);
        this.IsPressed = false;
        // The capture is released last, after the pressed state is cleared.
        this.ReleaseTouchCapture(e.TouchDevice);
    }

    protected override void OnPreviewStylusDown(StylusDownEventArgs e)
    {
        base.OnPreviewStylusDown(e);
    }

    protected override void OnPreviewStylusUp(StylusEventArgs e)
    {
        base.OnPreviewStylusUp(e);
    }

    public object InnerContent
    {
        get => GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    public bool IsActivated
    {
        get => (bool)GetValue(IsActivatedProperty);
        set => SetValue(IsActivatedProperty, value);
    }
}
