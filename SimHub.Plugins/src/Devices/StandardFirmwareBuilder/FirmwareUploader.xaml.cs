/*
 * Dialog that flashes firmware bytes to a board over a chosen serial port. The constructor fills a
 * MainModel with port names and preselects a matching device. Upload_Click first probes the port
 * through WithSerialPort, then decodes FirmwareData into lines and hands them to
 * ArduinoSketchUploader on a worker task. UploadLogger and UploadProgressLogger report into the
 * dialog during the upload. FirmwareData must be set before the upload button is used.
 */
using ArduinoUploader;
using ArduinoUploader.Hardware;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TaltaZa.Serial;
using SimHub.Plugins.UI;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    /// <summary>
    /// Logique d'interaction pour FirmwareUploader.xaml
    /// </summary>
    public partial class FirmwareUploader : SHDialogContentBase
    {
        public bool UploadSuccessful { get; private set; }

        public FirmwareUploader()
        {
            this.InitializeComponent();

            this.ShowCancel = true;
            Model = new MainModel();
            RefreshSerialPorts();

            // Looks up a device by two fixed identifiers and selects its port only if that name is
            // also in the list just loaded.
            var device =  SerialPortDescriptionHelper.GetSerialPort(0x8888, 0x9778);
            if (device != null) {
                if (Model.SerialPorts.Contains(device.PortName))
                {
                    Model.SelectedSerialPort = device.PortName;
                }
            }
        }

        public byte[] FirmwareData { get; set; }

        private void RefreshSerialPorts()
        {
            Model.SerialPorts = SerialPortDescriptionHelper.GetPortNames();
            // Re-running the description update keeps the shown VID and PID text in step with the
            // new list even when the selected name itself does not change.
            Model.OnSelectedSerialPortChanged();
        }

        private void refreshPortList(object sender, RoutedEventArgs e)
        {
            RefreshSerialPorts();
        }

        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MainModel), typeof(FirmwareUploader), new PropertyMetadata(null));

        public MainModel Model
        {
            get => (MainModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public override String Title { get => "Firmware flash"; }

        /// <summary>
        /// Opens the port with DTR and RTS raised and a 500 ms read timeout, runs action on it and
        /// returns its result. An open failure or a thrown exception shows a message box and
        /// returns false, and the port is closed on every path.
        /// </summary>
        private bool WithSerialPort(string portName, Func<SHSerialPort, bool> action)
        {
            SHSerialPort serialPort = null;
            try
            {
                serialPort = new SHSerialPort(portName)
                    .SetUsage(nameof(FirmwareUploader));
                serialPort.Open();
                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
                serialPort.ReadTimeout = 500;
            }
            catch (Exception e)
            {
                serialPort?.Close();
                MessageBox.Show("Could not open serial port, please close any application using it and retry :" + e.Message);
                return false;
            }


            try
            {
                return action(serialPort);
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
            try
            {
                // A no-op action only checks that the port can be opened before the uploader opens
                // it itself; on failure the finally block still re-enables the dialog.
                if (!WithSerialPort(Model.SelectedSerialPort, (port) =>
                        {
                            return true;
                        }))
                {
                    return;
                }

                var hexFile = System.Text.Encoding.Default.GetString(FirmwareData);
                var logger = new UploadLogger(statusLabel);
                var progressLogger = new UploadProgressLogger(uploadPB);
                var uploader = new ArduinoSketchUploader(new ArduinoSketchUploaderOptions()
                {
                    PortName = Model.SelectedSerialPort,
                    ArduinoModel = ArduinoModel.Leonardo
                }, logger, progressLogger);
                try
                {
                    await Task.Run(() =>
                    {
                        // Splitting on both CR and LF with empty entries removed gives one entry
                        // per line for Windows line endings: "A\r\nB\r\n" yields two entries, not
                        // four.
                        uploader.UploadSketch(hexFile.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    });

                    await SHMessageBox.Show("Flash successful");
                    // Set only after the success message is dismissed; a failed flash leaves it
                    // unchanged.
                    UploadSuccessful = true;
                    if (CloseAfterFlash)
                    {
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    Logging.Current.ErrorFormat("Could not flash firmware." + ex.ToString());
                    await SHMessageBox.Show("Could not flash firmware.");
                }


            }
            finally {
                Dialog.IsEnabled = true;
            }
        }

        public bool CloseAfterFlash { 
            get { return (bool)GetValue(CloseAfterFlashProperty); }
            set { SetValue(CloseAfterFlashProperty, value); }
        }
        /// <summary>
        /// Defaults to true, so unless a host sets it the dialog closes itself after a successful
        /// flash.
        /// </summary>
        public static readonly DependencyProperty CloseAfterFlashProperty = DependencyProperty.Register("CloseAfterFlash", typeof(bool), typeof(FirmwareUploader), new PropertyMetadata(true));


        private void me_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
