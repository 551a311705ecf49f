/*
 * Dialog that streams fan values to a device while it is open. LoadDevice connects a driver to one
 * serial port and creates one FanTest per fan the device reports. It then starts a timer that
 * sends all slider values about every 16 ms. Closed stops the timer and disposes the driver.
 */
using LanleLio.Base;
using LanleLio.Mapper;
using LanleLio.StandardDriver;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using TaltaZa.Serial;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic
{
    /// <summary>
    /// Interaction logic for FansTester.xaml
    /// </summary>
    public partial class FansTester : SimHub.Plugins.UI.SHDialogContentBase
    {
        public FansTester()
        {
            InitializeComponent();

            this.ShowOk = true;
        }

        /// <summary>
        /// The timer is stopped before the driver is disposed. Device is cleared first through a
        /// local copy, so a pending tick's Device?. call sees null instead of a disposed driver.
        /// </summary>
        public override void Closed()
        {
            this.Timer?.Stop();
            LanleLio.StandardProtocolDriver device = Device;

            this.Device = null;
            if (device != null)
                device.Dispose();

            base.Closed();
        }

        public LanleLio.StandardProtocolDriver Device { get; private set; }

        public ObservableCollection<FanTest> FansValues
        {
            get => (ObservableCollection<FanTest>)GetValue(FansValuesProperty);
            set => SetValue(FansValuesProperty, value);
        }

        public static readonly DependencyProperty FansValuesProperty =
            DependencyProperty.Register(nameof(FansValues), typeof(ObservableCollection<FanTest>), typeof(FansTester), new PropertyMetadata(null));

        /// <summary>
        /// Must be called before the dialog is shown, because FansValues and Timer are created only
        /// here. The driver is built for the single given port, with a neutral LED mapper.
        /// </summary>
        public void LoadDevice(string SerialPort)
        {
            Device = LanleLio.StandardProtocolDriver.GetDevice(new NeutralLedsMapper(), null, new[] { TaltaZa.Serial.SerialPortDescriptionHelper.GetSerialPort(SerialPort, false) }) as LanleLio.StandardProtocolDriver;

            this.FansValues = new ObservableCollection<FanTest>();

            for(int i = 0; i < Device.StandardDeviceInformations.FansCount; ++i)
                this.FansValues.Add(new FanTest(i));

            // Send priority makes ticks run ahead of most other dispatcher work on the UI thread.
            Timer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Send);
            Timer.Interval = TimeSpan.FromMilliseconds(16);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        public DispatcherTimer Timer { get; private set; }
        /// <summary>
        /// Each value is scaled by dividing by 100, so a slider value of 50 is sent as 0.5. The
        /// window closes itself once the driver reports that it is disconnected.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Device?.SendFans(new FansState(this.FansValues.Select(i => i.Value/100).ToArray()));

            if(!Device.IsConnected)
                this.Close();
        }
    }
}
