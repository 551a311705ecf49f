/*
 * A serial port selector. It rebuilds Ports on load, when the drop-down opens, when SerialPortName
 * or IsRequired changes, and when USB devices or remote serial servers change. UpdatePorts drops
 * ports that OnApplyFilter handlers hide, adds back previously used COM ports marked disconnected,
 * optionally puts a None entry first, and selects the entry matching SerialPortName. Selecting an
 * entry writes its PortName back to SerialPortName, which binds two-way by default and calls
 * UpdatePorts again. Identify opens a dialog that uses the same filter handlers and assigns the
 * port it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TaltaZa;
using TaltaZa.Serial;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for SerialPortComboBox.xaml
    /// </summary>
    public partial class SerialPortComboBox
    {

        public static readonly DependencyProperty PortsProperty = DependencyProperty.Register("Ports", typeof(List<SerialPortDescription>), typeof(SerialPortComboBox), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedPortDescriptionProperty = DependencyProperty.Register("SelectedPortDescription", typeof(SerialPortDescription), typeof(SerialPortComboBox), new PropertyMetadata(null, SelectedPortDescriptionChanged));
        /// <summary>
        /// Binds two-way by default. Each change calls UpdatePorts, which rebuilds the list and
        /// reselects.
        /// </summary>
        public static readonly DependencyProperty SerialPortNameProperty = DependencyProperty.Register("SerialPortName", typeof(string), typeof(SerialPortComboBox), new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PortChanged)));
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(bool), typeof(SerialPortComboBox), new PropertyMetadata(false, (s, e) => s.As<SerialPortComboBox>()?.UpdatePorts()));
        public static readonly DependencyProperty ShowIdentifyButtonProperty = DependencyProperty.Register("ShowIdentifyButton", typeof(bool), typeof(SerialPortComboBox), new PropertyMetadata(true));
        public static readonly DependencyProperty KeepMissingPortsProperty = DependencyProperty.Register("KeepMissingPorts", typeof(bool), typeof(SerialPortComboBox), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowNoneProperty = DependencyProperty.Register("ShowNone", typeof(bool), typeof(SerialPortComboBox), new PropertyMetadata(true));
        private bool allowRemotePorts = false;
        public bool IsRequired
        {
            get { return (bool)this.GetValue(IsRequiredProperty); }
            set { this.SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// Remembers each COM name seen in SerialPortName during this control's lifetime, so
        /// KeepMissingPorts can list it after the device is gone.
        /// </summary>
        HashSet<string> UsedSerialPorts = new HashSet<string>();
        public SerialPortComboBox()
        {
            InitializeComponent();
            Loaded += SerialPortComboBox_Loaded;
            Unloaded += SerialPortComboBox_Unloaded;
        }

        public bool ShowIdentifyButton
        {
            get { return (bool)this.GetValue(ShowIdentifyButtonProperty); }
            set { this.SetValue(ShowIdentifyButtonProperty, value); }
        }

        public event EventHandler<SerialPortDescriptionFilterEventArgs> OnApplyFilter;

        public List<SerialPortDescription> Ports
        {
            get { return (List<SerialPortDescription>)this.GetValue(PortsProperty); }
            set { this.SetValue(PortsProperty, value); }
        }

        public SerialPortDescription SelectedPortDescription
        {
            get { return (SerialPortDescription)this.GetValue(SelectedPortDescriptionProperty); }
            protected set { this.SetValue(SelectedPortDescriptionProperty, value); }
        }

        public string SerialPortName
        {
            get { return (string)this.GetValue(SerialPortNameProperty); }
            set { this.SetValue(SerialPortNameProperty, value); }
        }

        /// <summary>
        /// Show an entry None for the field
        /// </summary>
        public bool ShowNone
        {
            get { return (bool)this.GetValue(ShowNoneProperty); }
            set { this.SetValue(ShowNoneProperty, value); }
        }

        /// <summary>
        /// Keep ports that have been used in the past
        /// </summary>
        public bool KeepMissingPorts
        {
            get { return (bool)this.GetValue(KeepMissingPortsProperty); }
            set { this.SetValue(KeepMissingPortsProperty, value); }
        }

        public void UpdatePorts()
        {
            try
            {
                var ports = SerialPortDescriptionHelper.GetSerialPorts().ToList();

                // Iterates a copy so removing from ports does not break the enumeration. A handler
                // hides a port by clearing e.Display.
                foreach(var port in ports.ToList())
                {
                    var e = new SerialPortDescriptionFilterEventArgs(port);
                    OnApplyFilter?.Invoke(this, e);
                    if (!e.Display)
                    {
                        ports.Remove(port);
                    }
                }

                if (!string.IsNullOrEmpty(SerialPortName))
                {
                    // Only names starting with COM, checked in upper case so "com4" counts, are
                    // remembered.
                    if (SerialPortName.ToUpper().StartsWith("COM"))
                    {
                        UsedSerialPorts.Add(SerialPortName);
                    }
                }

                if (KeepMissingPorts)
                {
                    foreach (var port in UsedSerialPorts)
                    {
                        // Example: SerialPortName was COM5 and the device is unplugged. COM5 is
                        // absent from the detected list, so a "Disconnected" entry keeps it
                        // displayable and selectable.
                        if (!ports.Any(i => i.PortName?.Equals(port, StringComparison.OrdinalIgnoreCase) ?? false))
                        {
                            ports.Add(new SerialPortDescription(port, "Disconnected") { IsDisconnected = true });
                        }
                    }
                }

                if (ShowNone)
                {
                    // Sorting happens only when ShowNone is true; the None entry then always sits
                    // at index 0.
                    ports = SerialPortDescriptionHelper.SortPorts(ports);
                    ports.Insert(0, new NoneSerialPortDescription() { IsNoneButRequired = IsRequired });
                }

                this.Ports = ports;

                // Falls back to the None entry. Without ShowNone and with no match, the selection
                // becomes null, and SerialPortName is left unchanged.
                var selected = ports.FirstOrDefault(i => i.PortName?.Equals(SerialPortName, StringComparison.OrdinalIgnoreCase) ?? false);
                if (selected == null)
                {
                    selected = ports.FirstOrDefault(i => i is NoneSerialPortDescription);
                }

                // Setting the selection writes PortName back to SerialPortName. If the value is
                // unchanged, WPF raises no change, so UpdatePorts does not recurse.
                SelectedPortDescription = selected;
            }
            catch (Exception)
            {
            }
        }

        private static void PortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SerialPortComboBox).UpdatePorts();
        }

        private static void SelectedPortDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var serialPortComboBox = (d as SerialPortComboBox);
            // A null selection never clears SerialPortName.
            if (serialPortComboBox.SelectedPortDescription != null)
            {
                serialPortComboBox.SerialPortName = serialPortComboBox.SelectedPortDescription.PortName;
            }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            UpdatePorts();
        }

        private void SerialPortComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePorts();
            // Subscribed on Loaded and removed on Unloaded, so the static events stop referencing
            // an unloaded control.
            TaltaZa.USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
            SHSerialPortRemote.SerialPortServiceDiscoveryService.Instance.RemoteServerDiscovered += USBChangeDetectorService_DevicesChanged;
        }

        private void SerialPortComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            TaltaZa.USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
            SHSerialPortRemote.SerialPortServiceDiscoveryService.Instance.RemoteServerDiscovered -= USBChangeDetectorService_DevicesChanged;
        }

        private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
        {
            // These events may arrive off the UI thread, so the rebuild is queued on the
            // dispatcher without waiting.
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdatePorts();
            });
        }

        private async void Identify_Click(object sender, RoutedEventArgs e)
        {
            var identificationDialog = new SerialPortIdentificationDialog();
            identificationDialog.OnApplyFilter += D_OnApplyFilter;
            var result = await identificationDialog.ShowDialogAsync(this, DialogOptions.None);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (identificationDialog.FoundPort != null)
                {
                    // Assigning SerialPortName triggers PortChanged, which rebuilds the list and
                    // selects the found port.
                    SerialPortName = identificationDialog.FoundPort.PortName;
                }
            }
        }

        private void D_OnApplyFilter(object sender, SerialPortDescriptionFilterEventArgs e)
        {
            // Forwards the dialog's filter requests to this control's subscribers with this as
            // sender, so the same handlers decide for the dialog's ports.
            this.OnApplyFilter?.Invoke(this, e);
        }
    }
}
