using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using FastMember;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// An object whose properties can be bound to formulas: its bindings are kept (and written to the
    /// dashboard file) by property name and computed through the dashboard's formula engine.
    /// </summary>
    public abstract class BindingBase : IBindable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void UpdateAppearance(string propertyName) => OnPropertyChanged(propertyName);

        protected void InvokePropertyChangedEx(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// A drawn property changed (named by the item's DrawnProperties): those who draw it are told.
        /// </summary>
        protected void NotifyRedrawNeeded(System.Enum property) => OnPropertyChanged(property.ToString());

        protected void NotifyChange<T>(System.Linq.Expressions.Expression<System.Func<T>> property) => RaisePropertyChanged(property);

        /// <summary>
        /// Only member-access lambdas such as () =&gt; Name work; any other body throws
        /// InvalidCastException.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> property) => OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

        [JsonIgnore, Browsable(false), WebIgnore]
        public virtual Dashboard Owner { get; set; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public LayerRepeatContext RepeatContext { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore), Browsable(false), WebIgnore]
        public BindingDictionnary Bindings
        {
            get => BindingHelper.GetBindings(this);
            // Null gives an empty dictionary, so Bindings is never set to null.
            set => BindingHelper.SetBindings(this, value ?? new BindingDictionnary());
        }

        /// <summary>
        /// Json.NET calls this, so an object without bindings writes no Bindings entry.
        /// </summary>
        public bool ShouldSerializeBindings() => Bindings.Count > 0;

        [JsonIgnore, Browsable(false), WebIgnore]
        public BindingDictionnary BindingsFast => BindingHelper.GetBindings(this, true);

        [JsonIgnore, Browsable(false), WebIgnore]
        public DashboardBindingData VisibilityBinding => GetBinding("Visible");

        [JsonIgnore, Browsable(false), WebIgnore]
        public DashboardBindingData RepetitionsBinding => GetBinding("Repetitions");

        private List<PropertyInfo> bindableProperties;

        /// <summary>
        /// The public writable properties that are not marked NoBinding.
        /// </summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public List<PropertyInfo> BindableProperties
        {
            // Built once per object from its runtime type, so subclass properties count;
            // read-only, private-setter and indexed properties are left out.
            get => bindableProperties ??= GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<NoBindingAttribute>(true) == null)
                .ToList();
            set => bindableProperties = value;
        }

        private TypeAccessor accessor;

        [JsonIgnore, Browsable(false), WebIgnore]
        public TypeAccessor Accessor
        {
            // Created once per object from its runtime type.
            get => accessor ??= TypeAccessor.Create(GetType());
            set => accessor = value;
        }

        public DashboardBindingData GetBinding(string propertyName)
        {
            return BindingHelper.GetBinding(this, propertyName);
        }

        public void SetBinding(string propertyName, DashboardBindingData data)
        {
            BindingHelper.SetBinding(this, propertyName, data);
        }

        /// <summary>
        /// Computes every binding of this object with the owner dashboard's formula engine and sets
        /// the results on the bound properties (a failed formula leaves its property as it was).
        /// </summary>
        protected void ComputeBindings()
        {
            var engine = Owner?.FormulaEngine;
            if (engine == null)
                return;
            var repeat = RepeatContext?.RepetitionStack;
            // The engine's stack is always replaced, with an empty list outside any repeat, so
            // $repeatIndex gives 0 there.
            engine.RepeatIndexStack = repeat ?? new List<int>();
            // Copied first, so a setter that changes the bindings does not break the loop.
            foreach (var binding in Bindings.Values.ToList())
            {
                if (binding.ValueSetter == null)
                    continue;
                object value;
                // Read before computing, so an error is reported when a formula starts failing,
                // not on every later failure.
                bool wasInvalid = binding.Formula?.Invalid == true;
                try
                {
                    value = binding.Compute(engine, () => GetType().Name + "." + binding.TargetPropertyName);
                }
                catch (System.Exception ex)
                {
                    if (!wasInvalid)
                        Owner.Editor?.ReportError(GetType().Name + "." + binding.TargetPropertyName + ": " + ex.Message);
                    continue;
                }
                // A null result leaves the property as it was.
                if (value != null)
                    binding.ValueSetter(value);
            }
        }
    }
}
