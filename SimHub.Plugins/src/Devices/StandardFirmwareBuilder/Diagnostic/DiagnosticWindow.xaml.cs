/*
 * Dialog for poking a serial device over a simple text command protocol. Each action opens the
 * port selected in MainModel through WithSerialPort, then sends a command and shows the reply or
 * fills the model. Each port is opened and closed again within one click, so no connection is kept
 * between actions. The model is the binding source, so port selection and device information reach
 * the UI through its properties.
 */
using LanleLio.StandardDriver;
using SimHub.Plugins.UI;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Serial;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic
{
    /// <summary>
    /// Interaction logic for DiagnosticWindow.xaml
    /// </summary>
    public partial class DiagnosticWindow : SHDialogContentBase
    {
        internal MainModel Model { get; }

        /// <summary>
        /// Model must exist before RefreshSerialPorts runs, because that method writes into it.
        /// DataContext is set last, after the model already holds the port list and description
        /// text.
        /// </summary>
        public DiagnosticWindow()
        {
            InitializeComponent();
            ShowOk = true;

            Model = new MainModel();
            RefreshSerialPorts();

            DataContext = Model;
        }

        /// <summary>
        /// Replacing the port list does not clear SelectedSerialPort. OnSelectedSerialPortChanged
        /// is called directly so the description is rebuilt and any stale device information is
        /// dropped.
        /// </summary>
        private void RefreshSerialPorts()
        {
            Model.SerialPorts = SerialPortDescriptionHelper.GetPortNames();
            Model.OnSelectedSerialPortChanged();
        }

        /// <summary>
        /// Does nothing when no port is selected. It sends "unloc" and reports success only when
        /// the trimmed reply is exactly "Upload unlocked". A timeout or a read error is caught here
        /// and shown as a failed unlock.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Model.SelectedSerialPort != null)
            {
                OEMProtocolDriverSerialExtensions.WithSerialPort(Model.SelectedSerialPort, port =>
                {
                    try
                    {
                        var result = port.GetStringCommand("unloc");
                        port?.Close();
                        if (result == "Upload unlocked")
                        {
                            MessageBox.Show("Upload successfully unlocked");
                            return true;
                        }

                        MessageBox.Show("Could not unlock upload");
                        return false;
                    }
                    catch
                    {
                        MessageBox.Show("Could not unlock upload");
                        return false;
                    }
                });
            }
        }

        private void refreshPortList(object sender, RoutedEventArgs e)
        {
            RefreshSerialPorts();
        }

        /// <summary>
        /// Sends "rnumb" and shows the raw reply in a message box. Failures are caught inside the
        /// action, so WithSerialPort's generic error message is not shown for them.
        /// </summary>
        private void ButtonResetSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            if (Model.SelectedSerialPort != null)
            {
                OEMProtocolDriverSerialExtensions.WithSerialPort(Model.SelectedSerialPort, port =>
                {
                    try
                    {
                        var result = port.GetStringCommand("rnumb");
                        port?.Close();
                        MessageBox.Show("Response : "+result);
                        return true;
                    }
                    catch
                    {
                        port?.Close();
                        MessageBox.Show("Could not get serial number");
                        return false;
                    }
                });
            }
        }

        /// <summary>
        /// Asks the device how many LEDs it has with "ledsc", then sends "sleds" followed by one
        /// r,g,b triple per LED and the 255,254,253 terminator. For example, 3 LEDs give 9 color
        /// bytes plus 3 terminator bytes. A non-numeric count reply throws, and WithSerialPort
        /// turns that into "Something went wrong."
        /// </summary>
        private void SetColor(byte r, byte g, byte b)
        {
            if (Model.SelectedSerialPort != null)
            {
                OEMProtocolDriverSerialExtensions.WithSerialPort(Model.SelectedSerialPort, port =>
                {
                    var ledsCount = port.GetIntCommand("ledsc");
                    port.WriteCommand("sleds");
                    for (int i = 0; i < ledsCount; i++)
                    {
                        port.Write(new byte[] { r, g, b }, 0, 3);
                    }
                    port.Write(new byte[] { 255, 254, 253 }, 0, 3); // End of RGB frame
                    return true;
                });
            }
        }

        /// <summary>
        /// Sends nothing when "matxc" reports zero matrix LEDs or fewer. Otherwise it writes 64
        /// color triples, whatever the reported count, followed by the same terminator as SetColor.
        /// </summary>
        private void MatrixSetColor(byte r, byte g, byte b)
        {
            if (Model.SelectedSerialPort != null)
            {
                OEMProtocolDriverSerialExtensions.WithSerialPort(Model.SelectedSerialPort, port =>
                {
                    var matrixLedsCount = port.GetIntCommand("matxc");
                    if (matrixLedsCount > 0)
                    {
                        port.WriteCommand("smatx");
                        for (int i = 0; i < 64; i++)
                        {
                            port.Write(new byte[] { r, g, b }, 0, 3);
                        }
                        port.Write(new byte[] { 255, 254, 253 }, 0, 3); // End of RGB frame
                    }
                    return true;
                });
            }
        }

        private void ButtonRedCount_Click(object sender, RoutedEventArgs e)
        {
            SetColor(255, 0, 0);
        }
        
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            SetColor(0, 0, 0);
        }

        private void ButtonGreenCount_Click(object sender, RoutedEventArgs e)
        {
            SetColor(0, 255, 0);
        }

        private void ButtonBlueCount_Click(object sender, RoutedEventArgs e)
        {
            SetColor(0, 0, 255);
        }

        private void ButtonWhiteCount_Click(object sender, RoutedEventArgs e)
        {
            SetColor(255, 255, 255);
        }

        private void MatrixRedCount_Click(object sender, RoutedEventArgs e)
        {
            MatrixSetColor(255, 0, 0);
        }

        private void MatrixClear_Click(object sender, RoutedEventArgs e)
        {
            MatrixSetColor(0, 0, 0);
        }

        private void MatrixGreenCount_Click(object sender, RoutedEventArgs e)
        {
            MatrixSetColor(0, 255, 0);
        }

        private void MatrixBlueCount_Click(object sender, RoutedEventArgs e)
        {
            MatrixSetColor(0, 0, 255);
        }

        private void MatrixWhiteCount_Click(object sender, RoutedEventArgs e)
        {
            MatrixSetColor(255, 255, 255);
        }

        /// <summary>
        /// Reads device information through the driver library rather than the raw command helpers.
        /// The model is updated only when the state is OK. Exceptions are swallowed, so nothing is
        /// shown for them.
        /// </summary>
        private void ButtonDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            if (Model.SelectedSerialPort != null)
            {
                try
                {
                    var info = StandardDeviceInformations.GetDeviceInformations(Model.SelectedSerialPort);
                    if(info.InformationsState == StandardDeviceInformationsState.OK)
                    {
                        Model.DeviceInformations = info;
                    }
                    else
                    {
                        MessageBox.Show("Could not read device informations " + info.Error);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The fan tester opens its own driver connection on the selected port, and the await keeps
        /// this window waiting until that dialog closes.
        /// </summary>
        private async void FansTest_Click(object sender, RoutedEventArgs e)
        {
            if (Model.SelectedSerialPort == null)
                return;
            var fanstest = new FansTester();
            fanstest.LoadDevice(Model.SelectedSerialPort);
            await fanstest.ShowDialogWindowAsync(this);
        }
    }
}
