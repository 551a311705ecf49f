/*
 * Common surface of both light proxies, so callers can drive either protocol the same way.
 */
using System.Windows.Media;

namespace SimHub.Bluetooth
{
	public interface IBluetoothLightDeviceProxy
	{
		bool Connected { get; }

		void Dispose();
		void SendColor(Color color);
		void TurnOff();
		bool TurnOn();
		void SetMode(bool useWhite);
	}
}
