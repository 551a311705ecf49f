// Stand-in for Xceed.Wpf.Toolkit's property-grid attributes (outside library, not served): the order,
// category order, expandable-object and items-source marks that the parts put on their models, with the
// item list an items source returns.
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string categoryName, int order)
        {
            CategoryName = categoryName;
            Order = order;
        }

        public string CategoryName { get; }

        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ExpandableObjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>The IItemsSource type whose GetValues gives the choices.</summary>
        public Type Type { get; }
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    public class Item
    {
        public string DisplayName { get; set; }

        public object Value { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        /// <summary>Adds a choice shown as its own text.</summary>
        public void Add(object value)
        {
            Add(new Item { Value = value, DisplayName = value?.ToString() });
        }
    }
}
