using System.Windows;

namespace SimHub.Plugins
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// The element's DataContext as T; default when it is not a T.
        /// </summary>
        public static T GetDataContext<T>(this FrameworkElement element)
        {
            return element.DataContext is T value ? value : default(T);
        }
    }
}
