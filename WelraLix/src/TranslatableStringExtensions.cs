using System;
using System.Windows;
using System.Windows.Data;

namespace WelraLix {
    /// <summary>
    /// Provides extension methods for <see cref="ITranslatableString"/> that apply translated values to dependency properties
    /// and keep the bound target updated when the translation changes.
    /// </summary>
    public static class TranslatableStringExtensions {
        /// <summary>
        /// Binds the <see cref="ITranslatableString.Value"/> of the provided translatable instance to the
        /// given dependency property on the target <see cref="DependencyObject"/>. The binding uses
        /// <see cref="BindingMode.OneWay"/>.
        /// </summary>
        /// <param name="translatable">The translatable string to bind. If <c>null</c>, the target property is cleared on a <see cref="FrameworkElement"/>.</param>
        /// <param name="target">The target dependency object to bind the property to (for example, a UI control).</param>
        /// <param name="dp">The dependency property to bind the translated value to.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="target"/> is <c>null</c>.</exception>
        public static void BindTo(this ITranslatableString translatable, DependencyObject target, DependencyProperty dp) {
            // A null target throws even when translatable is null.
            if (target == null) {
                throw new ArgumentNullException(nameof(target));
            }

            // If translatable is null, clear the property's local value.
            if (translatable == null) {
                (target as FrameworkElement)?.ClearValue(dp);
                return;
            }

            // Binding to "Value" relies on the source raising PropertyChanged for Value.
            // TranslatableConstant never does, so it binds once.
            Binding binding = new Binding("Value") { 
                Source = translatable, 
                Mode = BindingMode.OneWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // Replaces any existing binding or local value on dp.
            BindingOperations.SetBinding(target, dp, binding);
        }

        /// <summary>
        /// Convenience wrapper that applies this <see cref="ITranslatableString"/> to the specified
        /// <paramref name="target"/>'s <paramref name="dp"/> using <see cref="BindTo"/>. Returns the
        /// same <see cref="ITranslatableString"/> instance for method chaining.
        /// </summary>
        /// <param name="translatable">The translatable string to apply.</param>
        /// <param name="target">The target dependency object that will receive the translated value.</param>
        /// <param name="dp">The dependency property to bind the translated value to.</param>
        /// <returns>The original <paramref name="translatable"/> instance.</returns>
        public static ITranslatableString ApplyTo(this ITranslatableString translatable, DependencyObject target, DependencyProperty dp) {
            // A null translatable is passed through and clears the property, and null is returned.
            translatable.BindTo(target, dp);
            return translatable;
        }
    }
}
