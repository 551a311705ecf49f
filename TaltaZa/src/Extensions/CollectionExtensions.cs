// Written for ACToolsUtilities: the collection helpers their callers (and 028/036) use; no TaltaZa file declared them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Sorts the collection in place by the key (stable), moving items so that bindings see the moves.
        /// </summary>
        public static void SortObservable<T, TKey>(this System.Collections.ObjectModel.ObservableCollection<T> collection, Func<T, TKey> keySelector)
        {
            var sorted = collection.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                var index = collection.IndexOf(sorted[i]);
                if (index != i) collection.Move(index, i);
            }
        }

        /// <summary>
        /// Puts newItem in the place of oldItem (nothing when oldItem is not in the list).
        /// </summary>
        public static void Replace<T>(this IList<T> list, T oldItem, T newItem)
        {
            var index = list.IndexOf(oldItem);
            if (index >= 0)
                list[index] = newItem;
        }

        /// <summary>
        /// Adds each item in order (for a set, items already there are skipped as Add does).
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Moves the item one place towards the start of the list; the first item stays.
        /// </summary>
        public static void Up(this IList list, object item)
        {
            var index = list.IndexOf(item);
            if (index > 0)
            {
                list.RemoveAt(index);
                list.Insert(index - 1, item);
            }
        }

        /// <summary>
        /// Moves the item one place towards the end of the list; the last item stays.
        /// </summary>
        public static void Down(this IList list, object item)
        {
            var index = list.IndexOf(item);
            if (index >= 0 && index < list.Count - 1)
            {
                list.RemoveAt(index);
                list.Insert(index + 1, item);
            }
        }

        /// <summary>
        /// Removes every item that matches, as List.RemoveAll does, for any collection (one
        /// Remove per item, so an observable collection raises one change each); returns the count.
        /// </summary>
        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
        {
            var removed = collection.Where(match).ToList();
            foreach (var item in removed)
            {
                collection.Remove(item);
            }
            return removed.Count;
        }

        /// <summary>
        /// The first item matching the predicate; when none does, the factory's item is added and returned.
        /// </summary>
        public static T FindOrAdd<T>(this ICollection<T> collection, Func<T, bool> predicate, Func<T> factory)
        {
            foreach (var item in collection)
            {
                if (predicate(item))
                    return item;
            }
            var created = factory();
            collection.Add(created);
            return created;
        }

        /// <summary>
        /// The item next to the given one, to select before removing it (AnimationEditor): the following item,
        /// else the preceding one; default when the item is alone or not in the list.
        /// </summary>
        public static T Closest<T>(this IList<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index < 0) return default(T);
            if (index + 1 < list.Count) return list[index + 1];
            return index > 0 ? list[index - 1] : default(T);
        }
    }
}
