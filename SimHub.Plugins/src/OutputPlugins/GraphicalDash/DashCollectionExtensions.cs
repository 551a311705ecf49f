/*
 * Walks the tree of dashboard items depth-first, visiting each parent before its children; any
 * item that is itself a component collection has children. Searches are lazy and yield matches at
 * every level, and font discovery reads each item's font properties through reflection. Flattening
 * for selection opens only containers that are ungrouped or temporarily ungrouped. Sequence
 * numbering hands out consecutive ids in the same order and calls PrepareWeb on each item, and a
 * matching reset sets every id to -1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public static class DashCollectionExtensions
    {
        public static IEnumerable<IGDashItem> FindItems(this IDashComponentCollection source, Func<IGDashItem, bool> condition)
        {
            // Delegates to the enumerable overload so the recursion lives in one place.
            foreach (var item in source.GetChildrens().FindItems(condition))
            {
                yield return item;
            }
        }
        public static IEnumerable<IGDashItem> FindItems(this IEnumerable<IGDashItem> source, Func<IGDashItem, bool> condition)
        {
            foreach (var item in source)
            {
                // A matching collection is yielded before its matching descendants, and a
                // collection that does not match is still searched.
                if (condition(item))
                    yield return item;

                if (item is IDashComponentCollection c)
                {
                    foreach (var nestedItem in c.FindItems(condition))
                    {
                        yield return nestedItem;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the fonts defined in the DashBoard
        /// </summary>
        /// <returns>
        /// The fonts actually used in the DashBoard, as specified by the Items defining them.
        /// </returns>
        public static IEnumerable<FontFamily> GetFonts(this IDashComponentCollection source)
        {
            foreach (var item in source.GetChildrens())
            {
                // Only properties declared as FontFamily are read. A null value is yielded as
                // null, and the same family may be returned more than once.
                var fontProps = item.GetType().GetProperties().Where(i => i.PropertyType == typeof(FontFamily));
                foreach (var prop in fontProps)
                {
                    if (prop.GetMethod != null)
                    {
                        yield return prop.GetValue(item) as FontFamily;
                    }
                }

                // String properties count as fonts only when they are edited with DashFontEditor;
                // their value is a font name, resolved through FontHelper.
                var stringFontProps = item.GetType().GetProperties().Where(i => i.PropertyType == typeof(string) && hasEditorAttribute(i));
                foreach (var prop in stringFontProps)
                {
                    if (prop.GetMethod != null)
                    {
                        var name = (prop.GetValue(item) as string);
                        yield return FontHelper.GetFontFamilyFromName(name);
                    }
                }

                if (item is IDashComponentCollection c)
                {
                    foreach (var font in c.GetFonts())
                    {
                        yield return font;
                    }
                }
            }
        }
        private static bool hasEditorAttribute(PropertyInfo i)
        {
            // Only the first EditorAttribute declared on the property is checked.
            var attrs = i.GetCustomAttributes(typeof(EditorAttribute), false)?.Cast<EditorAttribute>();
            if (attrs != null && attrs.Any())
            {
                var attr = attrs.FirstOrDefault();
                // EditorAttribute stores its editor type by assembly-qualified name, so the editor
                // must be exactly DashFontEditor.
                return attr?.EditorTypeName == typeof(DashFontEditor).AssemblyQualifiedName;
            }
            return false; //NO EditorAttribute defined for font
        }

        /// <summary>
        /// Returns a flat list of items
        /// This list simulates the a list of single item, where Controls are split
        /// </summary>
        /// <returns>
        /// The list of items, with unwinded controls.
        /// </returns>
        public static List<DrawableItem> GetSelectableItems(this IDashComponentCollection source)
        {
            var list = new List<DrawableItem>();
            foreach (var item in source.GetChildrens())
            {
                // Containers that are ungrouped or temporarily ungrouped are opened and their
                // items added in place; a grouped container is added as one item.
                if (item is ContainerItemBase container && (!container.IsGrouped || container.TemporaryUnGroup))
                    list.AddRange(container.GetSelectableItems());
                else
                    list.Add(item as DrawableItem);
            }
            return list;
        }

        public static int SetSequenceIds(this IDashComponentCollection source,int current)
        {
            foreach (var item in source.GetChildrens())
            {
                // Ids follow pre-order. Starting from 0, a child A holding B and C, followed by D,
                // gives A=0, B=1, C=2, D=3 and returns 4.
                item.Sid = current++;
                item.PrepareWeb();
                if (item is IDashComponentCollection c)
                {
                    // The nested call returns the next free id, so numbering continues after the
                    // subtree.
                    current = c.SetSequenceIds(current);
                }
            }
            return current;
        }

        public static void ResetSequenceIds(this IDashComponentCollection source)
        {
            foreach (var item in source.GetChildrens())
            {
                // Every item, nested ones included, goes back to -1.
                item.Sid = -1;

                if (item is IDashComponentCollection c)
                {
                    c.ResetSequenceIds();
                }
            }
        }
    }
}
