// Written for the devices plugin: Replace, which its callers (036 Devices, ShakeIt, RGB driver, GraphicalDash) use; no TaltaZa file declared it.
using System.Collections.ObjectModel;

namespace TaltaZa
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Puts newItem in the place of oldItem (one Replace notice, the order kept); nothing when oldItem is not there.
        /// </summary>
        public static void Replace<T>(this ObservableCollection<T> collection, T oldItem, T newItem)
        {
            var index = collection.IndexOf(oldItem);
            if (index >= 0)
            {
                collection[index] = newItem;
            }
        }
    }
}
