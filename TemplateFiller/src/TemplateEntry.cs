/*
 * Represents one fillable setting of a template: its grouping, name, title, type, default and
 * current value, condition, and the limits, list values or pin map its type uses. Every setter
 * compares with the stored value and raises PropertyChanged only on a real change, so bound views
 * refresh only when something differs. The Type string picks which adapter Adapter builds, and
 * Active asks that adapter, so a change of Type also announces Adapter and Active. When written
 * with Newtonsoft.Json, null properties are skipped, IsEnabled, Conflict, Adapter, Active and
 * PinList are ignored, and Min, IsInput and UniqueId go through ShouldSerialize methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace TemplateFiller
{
    public class TemplateEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Each instance gets a fresh Guid when constructed; deserializing replaces it only if the
		/// JSON holds a UniqueId.
		/// </summary>
		System.Guid _UniqueId = System.Guid.NewGuid();
		public System.Guid UniqueId
		{
			get
			{
				return _UniqueId;
			}
			set
			{
				if (_UniqueId == value) return;
				_UniqueId = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(UniqueId)));

            }
        }
        /// <summary>
        /// Newtonsoft.Json finds this method by its name; the id is written only for type
        /// "uniqueid", so every other entry gets a new id each time it is loaded.
        /// </summary>
        public bool ShouldSerializeUniqueId ()
        {
            return this.Type == "uniqueid";
        }

        string _Group;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Group
		{
			get
			{
				return _Group;
			}
			set
			{
				// Ordinal comparison, so a change of letter case alone counts as a change and
				// raises the event.
				if (string.Equals (_Group, value, StringComparison.Ordinal)) return;
				_Group = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Group)));
            }
        }

		string _SubGroup;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SubGroup
		{
			get
			{
				return _SubGroup;
			}
			set
			{
				if (string.Equals (_SubGroup, value, StringComparison.Ordinal)) return;
				_SubGroup = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SubGroup)));
            }
        }

		string _Name;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (string.Equals (_Name, value, StringComparison.Ordinal)) return;
				_Name = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

		string _Title;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				if (string.Equals (_Title, value, StringComparison.Ordinal)) return;
				_Title = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

		string _DefaultValue;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultValue
		{
			get
			{
				return _DefaultValue;
			}
			set
			{
				if (string.Equals (_DefaultValue, value, StringComparison.Ordinal)) return;
				_DefaultValue = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DefaultValue)));
            }
        }

		string _Type;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				if (string.Equals (_Type, value, StringComparison.Ordinal)) return;
				_Type = value;
                // Adapter and Active are computed from Type, so their listeners are told as well,
                // before Type itself.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Adapter)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Active)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
            }
        }

		string _Template;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Template
		{
			get
			{
				return _Template;
			}
			set
			{
				if (string.Equals (_Template, value, StringComparison.Ordinal)) return;
				_Template = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Template)));
            }
        }

		string _Value;
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Value
		{
			get
			{
				return _Value;
			}
			set
			{
				if (string.Equals (_Value, value, StringComparison.Ordinal)) return;
				_Value = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        string _Condition;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Condition
		{
			get
			{
				return _Condition;
			}
			set
			{
				if (string.Equals (_Condition, value, StringComparison.Ordinal)) return;
				_Condition = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Condition)));
            }
        }

        /// <summary>
        /// Runtime state only, never written to JSON.
        /// </summary>
        bool _IsEnabled;
        [JsonIgnore]
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                if (_IsEnabled == value) return;
                _IsEnabled = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        /// <summary>
        /// Runtime state only, never written to JSON; an unchanged string raises nothing.
        /// </summary>
        string _Conflict;
        [JsonIgnore]
        public string Conflict
        {
            get
            {
                return _Conflict;
            }
            set
            {
                if (string.Equals(_Conflict, value, StringComparison.Ordinal)) return;
                _Conflict = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Conflict)));
            }
        }

        /// <summary>
        /// A new adapter is built on every read, so each read returns a different instance.
        /// Matching is exact except for pins, where any type starting with "pin" picks PinAdapter;
        /// unknown types fall back to the plain AdapterBase.
        /// </summary>
        [JsonIgnore]
        public AdapterBase Adapter
        {
            get
            {
                if (Type == "bool")
                {
                    return new BoolAdapter(this);
                }
                else if (Type.StartsWith("pin"))
                {
                    return new PinAdapter(this);
                }
                else if (Type == "int")
                {
                    return new IntAdapter(this);
                }
                else if (Type == "double")
                {
                    return new DoubleAdapter(this);
                }
                else if (Type == "list")
                {
                    return new ListAdapter(this);
                }
                else return new AdapterBase(this);
            }
        }

        /// <summary>
        /// Null is left out of the JSON, so a missing Decimals reads back as null.
        /// </summary>
        int? _Decimals;
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public int? Decimals
        {
            get
            {
                return _Decimals;
            }
            set
            {
                if (System.Nullable.Equals (_Decimals, value)) return;
                _Decimals = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Decimals)));
            }
        }

		int _Min = 0;
        public int Min
		{
			get
			{
				return _Min;
			}
			set
			{
				if (_Min == value) return;
				_Min = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Min)));
            }
        }
        /// <summary>
        /// Min is written only when nonzero; a missing Min reads back as the field's default of 0.
        /// </summary>
        public bool ShouldSerializeMin()
        {
            return this.Min != 0;
        }

        /// <summary>
        /// Stays null unless set, and null is left out of the JSON.
        /// </summary>
        int? _Max = null;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Max
		{
			get
			{
				return _Max;
			}
			set
			{
				if (System.Nullable.Equals (_Max, value)) return;
				_Max = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Max)));
            }
        }

        /// <summary>
        /// Unlike Min, dMin has no ShouldSerialize method and is always written, even at 0.
        /// </summary>
        double _dMin = 0;
        public double dMin
        {
            get
            {
                return _dMin;
            }
            set
            {
                // Exact double equality, so any tiny difference in value raises the event.
                if (_dMin == value) return;
                _dMin = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(dMin)));
            }
        }

        double? _dMax = null;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? dMax
        {
            get
            {
                return _dMax;
            }
            set
            {
                if (System.Nullable.Equals(_dMax, value)) return;
                _dMax = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(dMax)));
            }
        }

        string _ListValues;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ListValues
        {
            get
            {
                return _ListValues;
            }
            set
            {
                if (string.Equals(_ListValues, value, StringComparison.Ordinal)) return;
                _ListValues = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ListValues)));
            }
        }

        string _Pins;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Pins
        {
            get
            {
                return _Pins;
            }
            set
            {
                if (string.Equals(_Pins, value, StringComparison.Ordinal)) return;
                _Pins = value;
                // PinList is parsed from Pins on each read, so its listeners are told along with
                // Pins.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PinList)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Pins)));
            }
        }
        /// <summary>
        /// Reads go through a freshly built adapter from Adapter, so they follow Type and the
        /// current Value.
        /// </summary>
        [JsonIgnore]
        public bool Active
        {
            get
            {
                return this.Adapter.IsActive;
            }
        }

        /// <summary>
        /// Parses Pins in the form group:key,value;key,value|group:... into nested dictionaries.
        /// Example: "A:1,x;2,y|B:3,z" gives A → {1: x, 2: y} and B → {3: z}. Empty segments such as
        /// a trailing '|' are skipped. A repeated group or key throws from Add or ToDictionary, and
        /// a segment lacking ':' or ',' throws an index error.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Dictionary<string, string>> PinList
        {
            get
            {
                Dictionary<string, Dictionary<string, string>> res = new Dictionary<string, Dictionary<string, string>>();
                // A null Pins is treated as empty and yields an empty dictionary.
                foreach (string s in (Pins ?? "").Split('|'))
                {
                    if (!string.IsNullOrEmpty(s)) res.Add(
                        s.Split(':')[0],
                        s.Split(':')[1].Split(';').Select(i => i.Split(',')).ToDictionary(i => i[0], i => i[1]));
                }
                return res;
            }
        }

        /// <summary>
        /// IsInput is written only when true, so a missing value reads back as false.
        /// </summary>
        public bool ShouldSerializeIsInput()
        {
            return IsInput;
        }

        bool _IsInput = false;
        public bool IsInput { get => _IsInput; set { if (_IsInput == value) return; _IsInput = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsInput))); } }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
