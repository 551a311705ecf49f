namespace System.Windows
{
    public static class ViewModelExtensions
    {
        /// <summary>
        /// The element's DataContext as T; default when it is not a T (or there is no element).
        /// </summary>
        public static T GetDataContext<T>(FrameworkElement element)
        {
            return element?.DataContext is T value ? value : default(T);
        }
    }
}
