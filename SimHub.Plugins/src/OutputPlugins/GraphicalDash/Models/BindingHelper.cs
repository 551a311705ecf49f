/*
 * Keeps a binding dictionary for each item and builds the delegates that each binding uses to read
 * and write its target property. GetBindings creates an item's dictionary lazily in a weak table.
 * Before returning it, GetBindings drops entries in None mode and initializes entries that have no
 * target. GetBinding fetches or creates a single entry and initializes it on first use through
 * InitBinding.
 */
using FastMember;
using SimHub.Plugins.DataPlugins.DataCore;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public static class BindingHelper
    {
        /// <summary>
        /// Returns the stored entry for propertyName, creating and storing an empty one when it is
        /// missing, so repeated calls for the same name return the same instance.
        /// </summary>
        public static DashboardBindingData GetBinding(IBindable item, string propertyName)
        {
            item.Bindings.TryGetValue(propertyName, out DashboardBindingData result);
            if (result == null)
            {
                result = new DashboardBindingData();
                item.Bindings[propertyName] = result;
            }
            if(result.TargetObject == null)
                InitBinding(item, propertyName, result);
            return result;
        }

        /// <summary>
        /// Points the binding at item and records the property name. When a public property of that
        /// name exists, it also records the type, allows text only for string and color gradients
        /// only for Color, and builds the getter and setter. For an unknown name, the type and
        /// delegates stay unset.
        /// </summary>
        private static void InitBinding(IBindable item, string propertyName, DashboardBindingData result)
        {
            result.TargetObject = item;
            var p = item.GetType().GetProperty(propertyName);
            result.TargetPropertyName = propertyName;
            if (p != null)
            {
                result.TargetType = p.PropertyType;
                result.AllowText = p.PropertyType == typeof(string);
                result.AllowColorGradient = p.PropertyType == typeof(Color);
                var pa = new PropertyAccessor(item.GetType(), p.Name);
                var ta = TypeAccessor.Create(item.GetType());
                result.ValueSetter = (o) => ta[item, p.Name] = o;
                result.ValueGetter = () => pa.GetValue(item);
            }
        }

        /// <summary>
        /// Because the entry is stored before the IsNone check, passing a None binding replaces and
        /// then deletes any existing entry, which clears that property's binding.
        /// </summary>
        public static void SetBinding(IBindable item, string propertyName, DashboardBindingData data)
        {
            item.Bindings[propertyName] = data;
            if (data.IsNone)
                item.Bindings.Remove(propertyName);
        }

        /// <summary>
        /// The keys are weak, so an item's dictionary can be collected along with the item and the
        /// table does not keep dashboard items alive.
        /// </summary>
        private static ConditionalWeakTable<IBindable, BindingDictionnary> _InternalBindings = new ConditionalWeakTable<IBindable, BindingDictionnary>();

        public static BindingDictionnary GetBindings(IBindable item, bool fast = false)
        {
            var dict = (BindingDictionnary)null;
            if (!_InternalBindings.TryGetValue(item, out dict))
            {
                dict = new BindingDictionnary();
                _InternalBindings.Add(item, dict);
            }

            if (dict.Any(i => (i.Value.Mode == BindingMode.None) || (i.Value.TargetObject == null)))
            {
                // Iterates over a copy because removing from a Dictionary while enumerating it
                // throws.
                foreach (var i in dict.ToList())
                {
                    if (i.Value.Mode == BindingMode.None)
                        dict.Remove(i.Key);

                    if (i.Value.TargetObject == null)
                        InitBinding(item, i.Key, i.Value);
                }
            }
            return dict;
        }

        public static void SetBindings(IBindable item, BindingDictionnary value)
        {
            // ConditionalWeakTable.Add throws when the key is already present, so the old entry is
            // removed first.
            _InternalBindings.Remove(item);
            _InternalBindings.Add(item, value);
        }
    }

    /// <summary>
    /// A named dictionary type whose constructors only pass through to Dictionary; the protected
    /// constructor serves serialization.
    /// </summary>
    public class BindingDictionnary : Dictionary<string, DashboardBindingData>
    {
        public BindingDictionnary() : base()
        { }

        public BindingDictionnary(int capacity) : base(capacity)
        { }

        public BindingDictionnary(IEqualityComparer<string> comparer) : base(comparer)
        { }

        public BindingDictionnary(IDictionary<string, DashboardBindingData> dictionary) : base(dictionary)
        { }

        public BindingDictionnary(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
        { }

        public BindingDictionnary(IDictionary<string, DashboardBindingData> dictionary, IEqualityComparer<string> comparer) : base(dictionary, comparer)
        { }

        protected BindingDictionnary(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
