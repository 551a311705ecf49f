/*
 * Turns a (MotionTarget, ActuatorRole) pair, the shape of ActuatorRoleAssignment.Assignement, into
 * display text for WPF bindings. Because it is a MarkupExtension, XAML can create it inline
 * without a resource entry.
 */
using SimHub.Plugins.Motion.Models;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    public class TargetRoleDescriptionConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            (MotionTarget target, ActuatorRole actuatorRole) = ((MotionTarget, ActuatorRole))value;
            var roleDescription = LocDescription.GetEnumDescription(actuatorRole);
            // Only Secondary changes the text: it gets a fixed English "Secondary " prefix.
            // Primary and any other target show just the role description.
            return target switch
            {
                MotionTarget.Primary => roleDescription,
                MotionTarget.Secondary => $"Secondary {roleDescription}",
                _ => roleDescription
            };
        }

        object IValueConverter.ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Only the forward direction is meaningful. Converting back always yields an empty
            // string.
            return string.Empty;
        }
    }
}
