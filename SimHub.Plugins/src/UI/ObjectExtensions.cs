// Written for SimHub.Plugins: the cast helper its callers use (SerialPortComboBox; 028's review aggregator); no file declared it.
namespace SimHub.Plugins
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The object as T, or null when it is not one.
        /// </summary>
        public static T As<T>(this object source) where T : class
        {
            return source as T;
        }
    }
}
