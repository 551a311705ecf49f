/*
 * A WPF panel that shows a dashboard's SettingsBuilder alongside a live runtime copy of it. When
 * SelectedIndex rises above 0, a fresh runtime copy is built from a clone of the bound builder.
 * The copy is reset to defaults, attached to a shared external value store and given an NCalc
 * engine. When SelectedIndex is 1, the bound builder is also serialized to indented JSON in
 * CurrentYaml. While the panel is loaded, every plugin data update calls DataUpdate on both
 * builders, and a 10 ms timer mirrors the runtime copy's properties into Output. Nested converters
 * write System.Drawing.Color as hex text for JSON and YAML.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa;
using TaltaZa.Extensions;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Logique d'interaction pour DashboardEditorSettingsPanelControl.xaml
    /// </summary>
    public partial class DashboardEditorSettingsPanelControl : System.Windows.Controls.UserControl
    {
        #region Bindings

        /// <summary>
        /// The rows shown for the runtime copy. Timer_Tick resizes this collection and overwrites
        /// it on each tick rather than replacing it.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(ObservableCollection<DisplayItem>), typeof(DashboardEditorSettingsPanelControl), new PropertyMetadata(null));

        public ObservableCollection<DisplayItem> Output
        {
            get { return (ObservableCollection<DisplayItem>)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        /// <summary>
        /// Exposes the runtime copy for binding. It is assigned only in SelectedIndexChanged, right
        /// after the private field.
        /// </summary>
        public static readonly DependencyProperty SettingsBuilderRuntimeCopyProperty = DependencyProperty.Register(nameof(SettingsBuilderRuntimeCopy), typeof(SettingsBuilder), typeof(DashboardEditorSettingsPanelControl), new PropertyMetadata(null));
        public SimHub.Plugins.SettingsBuilderModule.SettingsBuilder SettingsBuilderRuntimeCopy
        {
            get { return (SimHub.Plugins.SettingsBuilderModule.SettingsBuilder)GetValue(SettingsBuilderRuntimeCopyProperty); }
            set { SetValue(SettingsBuilderRuntimeCopyProperty, value); }
        }

        /// <summary>
        /// A plain-field mirror of the SettingsBuilder dependency property, kept current by
        /// OnSettingsBuilderChanged. Instance_DataUpdated reads this field instead of the property.
        /// </summary>
        private SimHub.Plugins.SettingsBuilderModule.SettingsBuilder _settingsBuilder;

        /// <summary>
        /// Stays null until SelectedIndex first rises above 0. The timer, the data-update handler
        /// and reloadDefaults all read it and tolerate null.
        /// </summary>
        private SimHub.Plugins.SettingsBuilderModule.SettingsBuilder _settingsBuilderRuntimeCopy;

        public static readonly DependencyProperty SettingsBuilderProperty = DependencyProperty.Register(nameof(SettingsBuilder), typeof(SimHub.Plugins.SettingsBuilderModule.SettingsBuilder), typeof(DashboardEditorSettingsPanelControl), new PropertyMetadata(null, OnSettingsBuilderChanged));
        /// <summary>
        /// A single store, initialised in the constructor, that is attached to every runtime copy
        /// this panel creates.
        /// </summary>
        private ExternalSettingsValuesStoreSettings ExternalSettingsValuesStoreSettings = new ExternalSettingsValuesStoreSettings();
        public SimHub.Plugins.SettingsBuilderModule.SettingsBuilder SettingsBuilder
        {
            get { return (SimHub.Plugins.SettingsBuilderModule.SettingsBuilder)GetValue(SettingsBuilderProperty); }
            set { SetValue(SettingsBuilderProperty, value); }
        }

        private static void OnSettingsBuilderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashboardEditorSettingsPanelControl)._settingsBuilder = (d as DashboardEditorSettingsPanelControl).SettingsBuilder;
        }

        /// <summary>
        /// Despite its name, this receives JSON text when SelectedIndex becomes 1.
        /// </summary>
        public static readonly DependencyProperty CurrentYamlProperty = DependencyProperty.Register(nameof(CurrentYaml), typeof(string), typeof(DashboardEditorSettingsPanelControl), new PropertyMetadata(""));
        public string CurrentYaml
        {
            get { return (string)GetValue(CurrentYamlProperty); }
            set { SetValue(CurrentYamlProperty, value); }
        }

        /// <summary>
        /// WPF calls the callback only when the value actually changes. Setting the same index
        /// again does not rebuild the runtime copy, and the default of 0 means no copy exists at
        /// first.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(
                nameof(SelectedIndex),
                typeof(int),
                typeof(DashboardEditorSettingsPanelControl),
                new PropertyMetadata(0, new PropertyChangedCallback((s, e) =>
                {
                    (s as DashboardEditorSettingsPanelControl).SelectedIndexChanged();
                })));
        #endregion

        public System.Windows.Threading.DispatcherTimer Timer { get; }

        /// <summary>
        /// One name/value row of the runtime copy. Each setter raises PropertyChanged only when the
        /// value differs, so rewriting unchanged rows on every tick notifies nothing. Value uses
        /// object.Equals, so boxed numbers compare by value.
        /// </summary>
        public class DisplayItem : System.ComponentModel.INotifyPropertyChanged
        {
            private string _propertyName;
            private object _value;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public string PropertyName
            {
                get { return _propertyName; }
                set
                {
                    if (_propertyName == value) return;
                    _propertyName = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PropertyName)));
                }
            }
            public object Value
            {
                get { return _value; }
                set
                {
                    if (Equals(_value, value)) return;
                    _value = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Any index above 0 discards the previous runtime copy and its state. For example,
        /// switching from 2 to 1 builds a new copy and then produces the JSON. Returning to 0 keeps
        /// the existing copy, and the timer goes on showing it.
        /// </summary>
        private void SelectedIndexChanged()
        {
            if (SelectedIndex > 0)
            {
                _settingsBuilderRuntimeCopy = JsonExtensions.JsonCloneSimple(SettingsBuilder);
                _settingsBuilderRuntimeCopy.RestoreDefaultSettings();
                _settingsBuilderRuntimeCopy.SetExternalStore(ExternalSettingsValuesStoreSettings);
                _settingsBuilderRuntimeCopy.SetEngine(new NCalcEngineBase());
                // The field is set before the dependency property, so the timer and handlers use
                // the same object that bindings receive.
                SettingsBuilderRuntimeCopy = _settingsBuilderRuntimeCopy;
            }

            if (SelectedIndex == 1)
            {


                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new SettingsExportContractResolver(),
                    Formatting = Formatting.Indented,
                    Converters = { new DrawingColorJsonConverter() }
                };


                // This serializes the bound builder, not the runtime copy. A null type argument
                // makes Json.NET use the object's own runtime type.
                var json = JsonConvert.SerializeObject(SettingsBuilder,null, settings);
                CurrentYaml = json;
            }
        }

        /// <summary>
        /// The store is initialised before any copy can be attached to it. Output is created here,
        /// so Timer_Tick never sees it as null. The timer is created here but runs only between
        /// Loaded and Unloaded.
        /// </summary>
        public DashboardEditorSettingsPanelControl()
        {
            InitializeComponent();
            Loaded += DashboardEditorSettingsPanelControl_Loaded;
            Unloaded += DashboardEditorSettingsPanelControl_Unloaded;

            ExternalSettingsValuesStoreSettings.Init();

            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(10);
            Timer.Tick += Timer_Tick;
            Output = new ObservableCollection<DisplayItem>();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // With no runtime copy, the list is empty, so Output shrinks to zero rows.
            var properties = _settingsBuilderRuntimeCopy?.GetProperties(true)?.ToList() ?? new List<KeyValuePair<string, object>>();
            // SetSize receives the target count and a factory for new rows. The loop then
            // overwrites rows by index. For example, three properties update rows 0 to 2 in place.
            Output.SetSize(properties.Count(), () => new DisplayItem());
            for (int i = 0; i < properties.Count; i++)
            {
                Output[i].PropertyName = properties[i].Key;
                Output[i].Value = properties[i].Value;
            }
        }

        private void DashboardEditorSettingsPanelControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PluginManager.Instance.DataUpdated -= Instance_DataUpdated;
            Timer.Stop();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in Unloaded stops a panel removed from the visual
        /// tree from receiving data updates or timer ticks.
        /// </summary>
        private void DashboardEditorSettingsPanelControl_Loaded(object sender, RoutedEventArgs e)
        {
            PluginManager.Instance.DataUpdated += Instance_DataUpdated;
            Timer.Start();
        }



        /// <summary>
        /// Both builders receive every update. Before a runtime copy exists, only the bound builder
        /// is updated.
        /// </summary>
        private void Instance_DataUpdated(ref GameData data, PluginManager manager)
        {
            _settingsBuilder?.DataUpdate();
            _settingsBuilderRuntimeCopy?.DataUpdate();
        }

        private void SHTabItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        private void DataGrid_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            

        }

        /// <summary>
        /// Resets only the runtime copy's values and does nothing while no copy exists. The bound
        /// builder is never touched.
        /// </summary>
        private void reloadDefaults(object sender, RoutedEventArgs e)
        {
            _settingsBuilderRuntimeCopy?.RestoreDefaultSettings();
        }

        /// <summary>
        /// Writes a Color as "#RRGGBB" when alpha is 255, otherwise as "#AARRGGBB". Opaque red
        /// gives "#FF0000", and FromArgb(128,255,0,0) gives "#80FF0000".
        /// </summary>
        public sealed class DrawingColorJsonConverter : JsonConverter<Color>
        {
            public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
            {
                // Write as hex string
                string hex = value.A == 255
                    ? $"#{value.R:X2}{value.G:X2}{value.B:X2}"
                    : $"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}";
                writer.WriteValue(hex);
            }

            /// <summary>
            /// A null token or blank text reads as Black. One leading '#' is removed. Six hex
            /// digits get alpha 255, and eight are read as ARGB. Any other length throws, and
            /// Convert.ToByte throws FormatException on non-hex digits.
            /// </summary>
            public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return Color.Black;

                string hex = ((string)reader.Value)?.Trim();

                if (string.IsNullOrEmpty(hex))
                    return Color.Black;

                if (hex[0] == '#')
                    hex = hex.Substring(1);

                if (hex.Length == 6){
                    return Color.FromArgb(255,
                        Convert.ToByte(hex.Substring(0, 2), 16),
                        Convert.ToByte(hex.Substring(2, 2), 16),
                        Convert.ToByte(hex.Substring(4, 2), 16));
                }

                if (hex.Length == 8)
                {
                    return Color.FromArgb(
                        Convert.ToByte(hex.Substring(0, 2), 16),
                        Convert.ToByte(hex.Substring(2, 2), 16),
                        Convert.ToByte(hex.Substring(4, 2), 16),
                        Convert.ToByte(hex.Substring(6, 2), 16));
                }

                throw new JsonSerializationException("Invalid color value: " + reader.Value?.ToString());
            }
        }
        /// <summary>
        /// The YAML counterpart of the JSON converter, using the same hex formats. It applies only
        /// to System.Drawing.Color.
        /// </summary>
        public sealed class DrawingColorYamlTypeConverter : IYamlTypeConverter
        {
            public bool Accepts(Type type) =>
                type == typeof(System.Drawing.Color);

            /// <summary>
            /// Consumes exactly one scalar. Unlike the JSON reader, empty text has no Black
            /// fallback: its length is 0, so it reaches the YamlException.
            /// </summary>
            public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
            {
                var value = parser.Consume<Scalar>().Value.Trim();

                if (value.StartsWith("#")) value = value.Substring(1);

                // Supported formats: RRGGBB or AARRGGBB
                if (value.Length == 6)
                {
                    return System.Drawing.Color.FromArgb(
                        255,
                        byte.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)
                    );
                }
                if (value.Length == 8)
                {
                    return System.Drawing.Color.FromArgb(
                        byte.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)
                    );
                }

                throw new YamlException($"Invalid color '{value}'");
            }

            public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
            {
                 var color = (System.Drawing.Color)value;

                // Always write as hex: RRGGBB or AARRGGBB (unquoted scalar)
                string hex = color.A == 255
                    ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
                    : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

                emitter.Emit(new Scalar(hex));
            }
        }

        /// <summary>
        /// Wraps another inspector and hides any property marked with YamlIgnore or JsonIgnore. The
        /// enum and parse members pass straight through to the wrapped inspector.
        /// </summary>
        public sealed class JsonAndYamlIgnoreTypeInspector : TypeInspectorSkeleton
        {
            private readonly ITypeInspector _inner;

            public JsonAndYamlIgnoreTypeInspector(ITypeInspector inner)
            {
                _inner = inner;
            }

            public override IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container)
            {
                return _inner.GetProperties(type, container)
                    .Where(p => !ShouldIgnore(p));
            }

            private static bool ShouldIgnore(IPropertyDescriptor property)
            {
                return
                    property.GetCustomAttribute<YamlDotNet.Serialization.YamlIgnoreAttribute>() != null ||
                    property.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>() != null ||
                    property.GetCustomAttribute<JsonIgnoreAttribute>() != null;
            }

            public override string GetEnumName(Type enumType, string name)
                => _inner.GetEnumName(enumType, name);

            public override string GetEnumValue(object enumValue)
                => _inner.GetEnumValue(enumValue);

            public override bool HasParseMethod(Type type) => _inner.HasParseMethod(type);

            public override object Parse(string value, Type type) => _inner.Parse(value, type);
        }



        /// <summary>
        /// Applies to every type the serializer visits. Any property whose resolved JSON name is
        /// exactly "CurrentValue" or "IsEditMode" is kept in the contract but never written.
        /// </summary>
        public class SettingsExportContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);

                foreach (var prop in properties)
                {
                    if (prop.PropertyName == "CurrentValue")
                        prop.ShouldSerialize = _ => false;
                    if (prop.PropertyName == "IsEditMode")
                        prop.ShouldSerialize = _ => false;
                }

                return properties;
            }
        }
    }
}
