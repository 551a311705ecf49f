/*
 * Flashes the remapper controller's firmware over a serial port from a dialog. The constructor
 * creates the MainModel, fills its port list and preselects the port that
 * SerialPortDescriptionHelper finds for a fixed USB id when that port is listed. Upload_Click
 * disables the dialog, checks that the selected port can be opened through WithSerialPort, and
 * then uploads the firmware as a Leonardo sketch on a worker thread. A successful upload closes
 * the dialog; a failed one is logged and reported, and the dialog is enabled again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Firmware;
using SimHub.Plugins.UI;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour FirmwareUploader.xaml
    /// </summary>
    public partial class FirmwareUploader : SHDialogContentBase
    {
        #region Dependency Property Definitions
        /// <summary>
        /// Defaults to false; Upload_Click passes its value to FirmwareHelper.GetFirmwareData,
        /// which decides which firmware data gets flashed.
        /// </summary>
        public static readonly DependencyProperty TripeFirmwareProperty = DependencyProperty.Register(nameof(TripeFirmware), typeof(bool), typeof(FirmwareUploader),
            new PropertyMetadata(defaultValue: false));
        public bool TripeFirmware
        {
            get { return (bool)GetValue(TripeFirmwareProperty); }
            set { SetValue(TripeFirmwareProperty, value); }
        }
        #endregion


        /// <summary>
        /// A dependency property, so bindings follow the model when it is replaced.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(MainModel), typeof(FirmwareUploader), new PropertyMetadata(null));

        public FirmwareUploader()
        {
            InitializeComponent();

            ShowCancel = true;

            // Must come before RefreshSerialPorts, which writes into Model.SerialPorts.
            Model = new MainModel();
            RefreshSerialPorts();

            // try to preselect port
            var arduino = SerialPortDescriptionHelper.GetSerialPort(0x8888, 0x9768);
            // The port is preselected only when its name is in the list just loaded, so the
            // selection always names a listed port.
            if (arduino != null && Model.SerialPorts.Contains(arduino.PortName))
                Model.SelectedSerialPort = arduino.PortName;

            Model.NewVersion = SimHub.Plugins.OutputPlugins.ControlRemapper.Firmware.FirmwareHelper.GetcurrentFirmwareVersion();
        }
        private void RefreshSerialPorts()
        {
            Model.SerialPorts = SerialPortDescriptionHelper.GetPortNames();
            // Runs after every list replacement, even when the selected name has not changed.
            Model.OnSelectedSerialPortChanged();
        }

        private void refreshPortList(object sender, RoutedEventArgs e)
        {
            RefreshSerialPorts();
        }

        public MainModel Model
        {
            get => (MainModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }


        /// <summary>
        /// Also passed to SetUsage when a port is opened, so the port is tagged with this dialog's
        /// name.
        /// </summary>
        public override string Title => "SimHub remapper controller firmware flash";

        /// <summary>
        /// Returns false, after showing a message, when the port cannot be opened or the action
        /// throws; otherwise the action's result.
        /// </summary>
        private bool WithSerialPort(string portName, Func<System.IO.Ports.SHSerialPort, bool> a)
        {
            System.IO.Ports.SHSerialPort serialPort = null;
            try
            {
                serialPort = new System.IO.Ports.SHSerialPort(portName).SetUsage(Title);
                serialPort.Open();
                // DTR and RTS are set only after Open succeeds.
                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
                // A read waits at most 500 ms for data.
                serialPort.ReadTimeout = 500;
            }
            catch (Exception ex)
            {
                serialPort?.Close();
                MessageBox.Show($"Could not open serial port, please close any application using it and retry, {ex.Message}");
                return false;
            }

            // Opening errors are handled above with their own message; this block handles only
            // what the action throws, and the finally block closes the port whether the action
            // returns or throws.
            try
            {
                return a(serialPort);

            }
            catch
            {
                serialPort?.Close();
                MessageBox.Show("Something went wrong.");
                return false;
            }
            finally
            {
                serialPort?.Close();
            }
        }

        private async void Upload_Click(object sender, RoutedEventArgs e)
        {
            Dialog.IsEnabled = false;

            // Opens and closes the port once as an availability check before the upload; when it
            // fails, the dialog is enabled again so the port can be freed or another one picked.
            if (!WithSerialPort(Model.SelectedSerialPort, port => true))
            {
                Dialog.IsEnabled = true;
                return;
            }

            // The firmware data is text; it is split into lines on CR and LF with empty entries
            // dropped before it is handed to the uploader.
            var firmwareData = FirmwareHelper.GetFirmwareData(TripeFirmware);
            var logger = new UploadLogger(statusLabel);
            var progressLogger = new UploadProgressLogger(uploadPB);
            var uploader = new ArduinoUploader.ArduinoSketchUploader(new ArduinoUploader.ArduinoSketchUploaderOptions()
            {
                PortName = Model.SelectedSerialPort,
                ArduinoModel = ArduinoUploader.Hardware.ArduinoModel.Leonardo
            }, logger, progressLogger);
            try
            {
                // Runs on a worker thread so the UI stays responsive; the loggers marshal back
                // with Dispatcher.Invoke.
                await Task.Run(() => uploader.UploadSketch(firmwareData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));

                MessageBox.Show(Window.GetWindow(this), "Flash successful");
                Close();
            }
            catch (Exception ex)
            {
                // The log keeps the full exception, while the user sees only a short message.
                Logging.Current.ErrorFormat("Could not flash firmware." + ex.ToString());
                MessageBox.Show(Window.GetWindow(this), "Could not flash firmware.");
            }         
            // Reached after both success and failure, so the dialog is enabled again in either
            // case.
            Dialog.IsEnabled = true;
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
