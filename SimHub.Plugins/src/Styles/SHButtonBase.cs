/*
 * A button base class that adds two bindable properties: a CornerRadius, which defaults to 3 on
 * every corner, and an AccessKey string that stays registered with the WPF access-key manager for
 * this button.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHButtonBase : Button
    {
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(SHButtonBase),
                new PropertyMetadata(new CornerRadius(3))
        );

        /// <summary>
        /// The key (e.g. the button's own text) that presses the button from the keyboard, registered with AccessKeyManager.
        /// </summary>
        public string AccessKey
        {
            get => (string)GetValue(AccessKeyProperty);
            set => SetValue(AccessKeyProperty, value);
        }

        public static readonly DependencyProperty AccessKeyProperty =
            DependencyProperty.Register(nameof(AccessKey), typeof(string), typeof(SHButtonBase),
                new PropertyMetadata(null, (d, e) =>
                {
                    // On each change the old key is unregistered before the new one is registered,
                    // so only the current key presses this button. Null or empty keys are skipped,
                    // so clearing the property just removes the old registration.
                    if (e.OldValue is string oldKey && oldKey.Length > 0) System.Windows.Input.AccessKeyManager.Unregister(oldKey, (IInputElement)d);
                    if (e.NewValue is string newKey && newKey.Length > 0) System.Windows.Input.AccessKeyManager.Register(newKey, (IInputElement)d);
                }));
    }
}
