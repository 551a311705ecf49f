/*
 * Status codes run 0 to 11. E_stopped_Servos_OFF and E_stopped_Servos_Hold implicitly take 7 and
 * 8, following Force_OfflineOFF = 6.
 */
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
	public enum System_Status
	{
		Unknown = 0,
		Offline = 1,
		Online = 2,
		Park = 3,
		StandBy = 4,
		Force_OfflineON = 5, 
		Force_OfflineOFF = 6,
		E_stopped_Servos_OFF,
		E_stopped_Servos_Hold, 
		Active = 9,
		Actuators_power_off = 10,
		ParkDone = 11
	}
}
