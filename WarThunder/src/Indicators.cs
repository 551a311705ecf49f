/*
 * Holds one reading of the game's indicators as settable properties that Newtonsoft.Json fills by
 * name, so each name mirrors a JSON key; keys with no matching property are ignored and absent
 * ones keep their default.
 */
namespace WarThunder
{
	public class Indicators
	{
		public bool valid { get; set; }
		/// <summary>
		/// Reported by the reader as the model name.
		/// </summary>
		public string type { get; set; }
		public double speed_01 { get; set; }
		public double speed_02 { get; set; }
		public double pedals1 { get; set; }
		public double pedals2 { get; set; }
		public double pedals3 { get; set; }
		public double pedals4 { get; set; }
		public double stick_elevator { get; set; }
		public double stick_ailerons { get; set; }
		public double vario { get; set; }
		public double altitude_hour { get; set; }
		public double altitude_min { get; set; }
		/// <summary>
		/// The reader multiplies this by 0.3048 to produce AltitudeMeter, the heave estimator's
		/// altitude input.
		/// </summary>
		public double altitude_10k { get; set; }
		/// <summary>
		/// Negated for the reported roll but passed unnegated to the heave estimator.
		/// </summary>
		public double aviahorizon_roll { get; set; }
		public double aviahorizon_pitch { get; set; }
		public double bank { get; set; }
		public double bank1 { get; set; }
		public double turn { get; set; }
		/// <summary>
		/// Yaw uses compass when nonzero, else compass1, else 0.
		/// </summary>
		public double compass { get; set; }
		public double compass1 { get; set; }
		public double compass2 { get; set; }
		public double clock_hour { get; set; }
		public double clock_min { get; set; }
		public double clock_sec { get; set; }
		/// <summary>
		/// One of eight readings the reader compares between samples to detect inactivity.
		/// </summary>
		public double manifold_pressure { get; set; }
		public double rpm { get; set; }
		public double oil_pressure { get; set; }
		public double oil_temperature { get; set; }
		public double head_temperature { get; set; }
		public double mixture1 { get; set; }
		public double carb_temperature { get; set; }
		public double carb_temperature1 { get; set; }
		public double fuel1 { get; set; }
		public double fuel2 { get; set; }
		public double fuel_pressure { get; set; }
		public double gears { get; set; }
		public double flaps { get; set; }
		public double throttle { get; set; }
		public double weapon1 { get; set; }
		public double prop_pitch { get; set; }
		public double ammo_counter1 { get; set; }
		public double ammo_counter2 { get; set; }
		public double ammo_counter3 { get; set; }
		public double ammo_counter4 { get; set; }
		public double ammo_counter5 { get; set; }
		public double ammo_counter6 { get; set; }
		public double blister1 { get; set; }
	}
}
