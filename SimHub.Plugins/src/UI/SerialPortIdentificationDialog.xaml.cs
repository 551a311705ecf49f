/*
 * Identifies a serial device as the user plugs it in. On load it takes a snapshot of the existing
 * ports and starts a polling timer. Each tick compares the current ports with the last snapshot.
 * When a new port appears and none has been found yet, it waits one second, reads the ports again,
 * and lets OnApplyFilter subscribers accept or reject each new port. Depending on how many ports
 * pass, it sets FoundPort, MultiDetection, GhostDetection or FailedDetection. OK is enabled only
 * while FoundPort is set, and polling stops once the dialog is unloaded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;
using Xceed.Wpf.Toolkit;

namespace SimHub.Plugins.UI
{
	/// <summary>
	/// Logique d'interaction pour SerialPortIdentificationDialog.xaml
	/// </summary>
	public partial class SerialPortIdentificationDialog : SHDialogContentBase
	{

		/// <summary>
		/// Each tick stops this timer and restarts it at the end, so ticks never overlap, even
		/// across the awaited delay.
		/// </summary>
		DispatcherTimer dispaterTimer = null;
		/// <summary>
		/// The baseline for comparison. It is replaced after each successful poll, so a port counts
		/// as added only if it appeared since the previous poll.
		/// </summary>
		List<SerialPortDescription > lastSerials = null;

		public SerialPortIdentificationDialog()
		{
			this.InitializeComponent();
			this.ShowOk = false;
			this.ShowCancel = true;
			this.IsOkEnabled = false;

			this.dispaterTimer = new DispatcherTimer();
			this.dispaterTimer.Tick += this.DispaterTimer_Tick;
			// The actual period is 10 ms plus the time spent enumerating ports, plus one second
			// whenever a new port is seen.
			this.dispaterTimer.Interval = TimeSpan.FromMilliseconds(10);

			this.Unloaded += this.SerialPortIdentificationDialog_Unloaded;
			this.Loaded += this.SerialPortIdentificationDialog_Loaded;
		}

		private void SerialPortIdentificationDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Ports present when the dialog loads are part of the baseline, so they are never
			// reported.
			this.lastSerials = SerialPortDescriptionHelper.GetSerialPorts();
			this.dispaterTimer.Start();
		}

		private void SerialPortIdentificationDialog_Unloaded(object sender, RoutedEventArgs e)
		{
			this.IsUnloaded = true;
		}

		/// <summary>
		/// Each new port is raised with its own args, and only ports whose Display is true
		/// afterwards are kept.
		/// </summary>
		public event EventHandler<SerialPortDescriptionFilterEventArgs> OnApplyFilter;

		public static readonly DependencyProperty FoundPortProperty = DependencyProperty.Register("FoundPort", typeof(SerialPortDescription), typeof(SerialPortIdentificationDialog), new PropertyMetadata(null));

		public SerialPortDescription FoundPort
		{
			get { return (SerialPortDescription)GetValue(FoundPortProperty); }
			set { SetValue(FoundPortProperty, value); }
		}

		public static readonly DependencyProperty HadMovementsProperty = DependencyProperty.Register("HadMovements", typeof(bool), typeof(SerialPortIdentificationDialog), new PropertyMetadata(false));
		public static readonly DependencyProperty MultiDetectionProperty = DependencyProperty.Register("MultiDetection", typeof(bool), typeof(SerialPortIdentificationDialog), new PropertyMetadata(false));

		public bool MultiDetection
		{
			get { return (bool)GetValue(MultiDetectionProperty); }
			set { SetValue(MultiDetectionProperty, value); }
		}

		public bool HadMovements
		{
			get { return (bool)GetValue(HadMovementsProperty); }
			set { SetValue(HadMovementsProperty, value); }
		}

		/// <summary>
		/// Once this is true, each tick finishes without restarting the timer.
		/// </summary>
		public bool IsUnloaded { get; private set; }


		public static readonly DependencyProperty FailedDetectionProperty = DependencyProperty.Register("FailedDetection", typeof(bool), typeof(SerialPortIdentificationDialog), new PropertyMetadata(false));

		public bool FailedDetection
		{
			get { return (bool)GetValue(FailedDetectionProperty); }
			set { SetValue(FailedDetectionProperty, value); }
		}

		public static readonly DependencyProperty GhostDetectionProperty = DependencyProperty.Register("GhostDetection", typeof(bool), typeof(SerialPortIdentificationDialog), new PropertyMetadata(false));

		public bool GhostDetection
		{
			get { return (bool)GetValue(GhostDetectionProperty); }
			set { SetValue(GhostDetectionProperty, value); }
		}

		private async void DispaterTimer_Tick(object sender, EventArgs e)
		{
			this.dispaterTimer.Stop();
			// If enumeration or a filter handler throws, the snapshot is left unchanged and
			// polling continues.
			try
			{
				List<SerialPortDescription> newSerials = SerialPortDescriptionHelper.GetSerialPorts();
				// Except returns the distinct ports in newSerials that are not equal to any port
				// in the snapshot.
				var addedSerial = newSerials.Except(this.lastSerials).ToList();

				

				// While a port is found, new ports still update the snapshot but are ignored. This
				// means a device plugged in then must be replugged after tryAgain.
				if (this.FoundPort == null && addedSerial.Count() > 0)
				{
					this.GhostDetection = false;
					this.MultiDetection = false;
					this.HadMovements = true;
					this.FailedDetection = false;

					// The ports are read again after one second, so the decision rests on the
					// later list. For example, a port that appears and then drops within that
					// second leaves addedSerial empty, which leads to FailedDetection.
					await Task.Delay(1000);

					newSerials = SerialPortDescriptionHelper.GetSerialPorts();
					addedSerial = newSerials.Except(this.lastSerials).ToList();
					this.HadMovements = false;

					this.GhostDetection = false;

                    List<SerialPortDescription> filteredSerial = new List<SerialPortDescription>();

                    foreach(SerialPortDescription detected in addedSerial)
					{
						SerialPortDescriptionFilterEventArgs args = new SerialPortDescriptionFilterEventArgs(detected);
						OnApplyFilter?.Invoke(this,args);
						if(args.Display)
						{
							filteredSerial.Add(detected);
						}
                    }

                    // Example: two new ports with one rejected gives 1, so FoundPort is set. Two
                    // accepted sets MultiDetection with no port. Two new ports with both rejected
                    // sets GhostDetection.
                    if (filteredSerial.Count() == 1)
					{
						this.FoundPort = filteredSerial.First();
						this.MultiDetection = false;
					}
					else if (filteredSerial.Count() > 1)
					{
						this.FoundPort = null;
						this.MultiDetection = true;
					}
					else if (filteredSerial.Count() == 0 && addedSerial.Count() > 0)
					{
						this.GhostDetection = true;
					}
					else if (filteredSerial.Count() == 0 && addedSerial.Count() == 0)
					{
						this.FailedDetection = true;
					}
				}
				// The snapshot advances even when nothing was detected, so removed ports drop out
				// and returning ports count as new again.
				this.lastSerials = newSerials;
			}
			catch
			{
			}
			finally
			{
				this.HadMovements = false;
			}
			// Enabled exactly when a single accepted port has been identified.
			this.IsOkEnabled = this.FoundPort != null;

			if (!this.IsUnloaded)
			{
				this.dispaterTimer.Start();
			}
		}

		private void validate_Click(object sender, RoutedEventArgs e)
		{
			// The validate button runs the dialog's normal OK path, because the dialog's own OK
			// button is hidden.
			this.Dialog.SimulateOk();
		}

		private void tryAgain_Click(object sender, RoutedEventArgs e)
		{
			// Clearing these resumes detection on the next tick, measured against the current
			// snapshot.
			this.FoundPort = null;
			this.MultiDetection = false;
		}


	}


}
