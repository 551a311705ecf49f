/*
 * Shows the live output of a UDP telemetry reader built from a sim manifest, so a user can check
 * that packets arrive and parse. The reader exists only while the control is loaded. Loaded
 * creates it and starts a 10 ms render-priority dispatcher timer, and Unloaded stops the timer
 * before disposing the reader. Each tick copies the reader's counters, port, run and pause state,
 * smoothed frequency and last parse status into ReceiverTesterModel. It then flattens the latest
 * packet's header fields, telemetry entries and custom fields into the model's name/value rows,
 * which FieldValue formats for display.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PropertyChanged;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Parser;
using SimHub.Plugins.ExternalSims.Runtime;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.ExternalSims.Editor
{
    /// <summary>
    /// Interaction logic for ReceiverTester.xaml
    /// </summary>
    public partial class ReceiverTester : SHDialogContentBase
    {

        public ExternalSimManifest Manifest { get; }

        /// <summary>
        /// Ticks run on the UI dispatcher thread, so the model and its ObservableCollection are
        /// changed on the same thread the bindings read from.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer UIUpdateTimer { get; private set; }


        public ReceiverTester(ExternalSimManifest manifest)
        {
            this.InitializeComponent();
            ShowOk = true;
            Loaded += ReceiverTester_Loaded;
            Unloaded += ReceiverTester_Unloaded;
            Manifest = manifest;
            UIUpdateTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render);

            // A 10 ms interval asks for up to about 100 refreshes per second; the real rate
            // depends on how busy the dispatcher is.
            UIUpdateTimer.Interval = TimeSpan.FromMilliseconds(10);
            UIUpdateTimer.Tick += UIUpdateTimer_Tick;

            Model = new ReceiverTesterModel();
        }

        /// <summary>
        /// Polls the reader rather than reacting to its events. It assumes reader is non-null,
        /// which holds because the timer only runs between Loaded and Unloaded.
        /// </summary>
        private void UIUpdateTimer_Tick(object sender, EventArgs e)
        {
            Model.PacketCounter = reader.PacketCounter;
            Model.PacketValidCounter = reader.PacketValidCounter;
            Model.IsPaused = reader.IsPaused;
            Model.IsRunning = reader.IsRunning;
            Model.UdpPort = reader.UdpPort;

            Model.SmoothedFrequency = reader.Frequency.SmoothedHz;

            Model.LastStatus = reader.LastStatus;
            // Read once into a local, so the null check and the three loops below all use one
            // reference.
            var latestData = reader.LatestData;
            if (latestData != null)
            {
                // Reflection over the public fields of TelemetryHeader; each field becomes a row
                // named after the field.
                foreach (var headerField in typeof(Fields.TelemetryHeader).GetFields())
                {
                    Model.AddOrUpdateValue(headerField.Name, headerField.GetValue(latestData.Header));
                }
                // Telemetry keys become row names through ToString. All three sources share one
                // set of names, so a custom field with the same name as a header or telemetry row
                // updates that row instead of adding a new one.
                foreach (var kvp in latestData.Telemetry)
                {
                    Model.AddOrUpdateValue(kvp.Key.ToString(), kvp.Value.Value);
                }
                foreach(var customField in latestData.CustomFields)
                {
                    Model.AddOrUpdateValue(customField.Key, customField.Value.Value);
                }
            }
            else
            {
                // With no packet available, every row is dropped. Rows are recreated in first-seen
                // order once data returns.
                Model.ClearValues();
            }
        }

        ExternalSimUDPReader reader;

        private void ReceiverTester_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before the dispose, so no further tick touches a disposed or
            // null reader.
            UIUpdateTimer.Stop();
            reader?.Dispose();
            reader = null;

    
        }

        private void ReceiverTester_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load creates a new reader, so loading again after an unload opens a fresh one.
            reader = new ExternalSimUDPReader(Manifest);
            UIUpdateTimer.Start();
        }



        /// <summary>
        /// Backed by a dependency property with a null default; the constructor sets it once.
        /// </summary>
        public ReceiverTesterModel Model
        {
            get { return (ReceiverTesterModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }


        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(ReceiverTesterModel), typeof(ReceiverTester), new PropertyMetadata(null));

      
    }

    public class ReceiverTesterModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DependsOn(nameof(Values))]
        public bool IsRunning
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }

        [DependsOn(nameof(Values))]
        public bool IsPaused
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }

        [DependsOn(nameof(Values))]
        public int UdpPort
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }


        [DependsOn(nameof(Values))]
        public ulong PacketCounter
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }

        [DependsOn(nameof(Values))]
        public ulong PacketValidCounter
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }

        [DependsOn(nameof(Values))]
        public ParseStatus LastStatus
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
            }
        }


        [DependsOn(nameof(Values))]
        public double SmoothedFrequency
        {
            get => field;
            internal set
            {
                if (field == value)
                    return;
                field = value;
            }
        }




        public void AddOrUpdateValue(string name, object value)
        {
            // Linear search with ordinal string equality, so each tick costs one scan of the rows
            // per value written.
            var fieldValue = Values.FirstOrDefault(i => i.Name == name);
            if (fieldValue == null)
            {
                fieldValue = new FieldValue()
                {
                    Name = name,
                    Value = value
                };
                // New rows are appended at the end, so display order follows the order in which
                // names first appear.
                Values.Add(fieldValue);
            }
            // For a row that was just created this changes nothing, because the Value setter
            // ignores an equal value.
            fieldValue.Value = value;
        }

        internal void ClearValues()
        {
            Values.Clear();
        }

        public System.Collections.ObjectModel.ObservableCollection<FieldValue> Values { get; } = new();


    }

    public class FieldValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DependsOn(nameof(Display))]
        public string Name
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                    return;
                field = value;
            }
        }


        [DependsOn(nameof(Display))]
        public object Value
        {
            get => field;
            set
            {
                // object.Equals compares boxed numbers by value, so re-assigning an unchanged 1.5
                // is skipped. A float 1.5 and a double 1.5 still count as different.
                if (Equals(field, value))
                    return;
                field = value;
            }
        }

        public string Display
        {
            get
            {
                if (Value == null)
                    return "Null";

                // Floats and doubles are rounded to exactly six decimals with the current
                // culture's separator: 2.5 becomes "2.500000" and 0.12345678 becomes "0.123457".
                // Other types use their own ToString.
                switch (Value)
                {
                    case float f:
                        return f.ToString("0.000000"); // 6 decimale plaatsen

                    case double d:
                        return d.ToString("0.000000");

                    default:
                        return Value.ToString();
                }
            }
        }



    }
}
