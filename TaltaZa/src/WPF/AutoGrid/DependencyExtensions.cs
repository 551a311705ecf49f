/*
 * Sets a dependency property only when its base value still comes from the default, leaving local,
 * style or inherited values alone; returns true when it wrote.
 */
using System.Windows;

namespace TaltaZa.WPF.AutoGrid
{
    public static class DependencyExtensions
    {
        public static bool SetIfDefault<T>(this DependencyObject o, DependencyProperty property, T value)
        {
            if (DependencyPropertyHelper.GetValueSource(o, property).BaseValueSource == BaseValueSource.Default)
            {
                o.SetValue(property, value);
                return true;
            }
            else return false;
        }
    }
}
