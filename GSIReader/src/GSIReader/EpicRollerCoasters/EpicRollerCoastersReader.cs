/*
 * Parses Epic Roller Coasters UDP datagrams, decoded as UTF-8 text, in which each value is a
 * letter tag followed by a bracketed number such as S[012.345]. Convert pulls out each value with
 * a regex per tag. It then turns the ride, cart and gun indices into names through three enums
 * whose member order defines the index mapping.
 */
using GSIReader.EpicRollerCoasters.Models;

using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GSIReader.EpicRollerCoasters
{
    public class EpicRollerCoastersReader : GameReaderCommon.UDP.UDPTelemetryReaderBase<EpicRollerCoastersTelemetry>
    {
        public EpicRollerCoastersReader(int port) : base(port)
        {
        }
        
        public override double PauseDelaySeconds { get => 0.5; }

        public override EpicRollerCoastersTelemetry Convert(byte[] data)
        {
            var dataString = UTF8Encoding.UTF8.GetString(data);
            // Every tag must be present and well formed: a failed match leaves nothing to parse,
            // so the Parse call throws and the whole sample is lost.
            var eRCTelemetry = new EpicRollerCoastersTelemetry()
            {
                speed = GetNumber("S", dataString),
                vibrationIntensity = GetNumber("V", dataString),
                vibrationFrequency = GetNumber("F", dataString),
                yaw = GetNumber("Y", dataString),
                pitch = GetNumber("P", dataString),
                roll = GetNumber("R", dataString),
                heave = GetNumber("H", dataString),
                sway = GetNumber("W", dataString),
                surge = GetNumber("U", dataString),
                yawVel = GetNumber("A", dataString),
                pitchVel = GetNumber("I", dataString),
                rollVel = GetNumber("O", dataString),
                rideIndex = GetInt("N", dataString),
                carIndex = GetInt("C", dataString),
                gunIndex = GetInt("G", dataString),
            };

            // Indices are stored as floats and cast back to int; ride 3 gives WYVERN_SIEGE and
            // cart 10 gives None, while a value outside an enum prints as its number.
            eRCTelemetry.rideName = ((RideType)(int)eRCTelemetry.rideIndex).ToString();
            eRCTelemetry.carName = ((CartType)(int)eRCTelemetry.carIndex).ToString();
            eRCTelemetry.gunName = ((GunType)(int)eRCTelemetry.gunIndex).ToString();

            return eRCTelemetry;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Members are positional, so inserting or reordering one shifts every later name.
        /// </summary>
        public enum GunType
        {
            NONE, SLINGSHOT, DART, CROSSBOW, SNOW_GUN, LASER_GUN, TOILET_GUN, CAL50, WAND, SHOTGUN, TUWHENA_VOLCANO,
            TROPICAL_ISLAND, NORTH_POLE, TWILIGHT, HAUNTED_CASTLE, OASIS, GREAT_CANYON, SPACE_STATION, SECRET_CAVE,CAL50_SUPRESSED,
        }
        public enum CartType
        {
            RockFalls, TRexKingdom, WyvernSiege, Snowland, NeonRider, Halloween,
            Armageddon, LostForest, DreadBlood, TuwhenaVolcano, None, TropicalIsland, NorthPole,
            Twilight, HauntedCastle, Oasis, GreatCanyon, SpaceStation, SecretCave, Skate
        }
        public enum RideType
        {
            NONE, ROCK_FALLS, TREX_KINGDOM, WYVERN_SIEGE, SNOW_LAND, NEON_RIDER, HALLOWEEN, ARMAGEDDON, LOST_FOREST, DREAD_BLOOD, TUWHENA_VOLCANO,
            TROPICAL_ISLAND, NORTH_POLE, TWILIGHT, HAUNTED_CASTLE, OASIS, GREAT_CANYON, SPACE_STATION, SECRET_CAVE, TUTORIAL, LOBBY
        }

        /// <summary>
        /// Matches the tag, then brackets around optional minus signs, three digits, a point and
        /// three digits; a second regex lifts the number out. So Y[-045.500] yields -45.5, while an
        /// unpadded value such as Y[1.5] is not found.
        /// </summary>
        private float GetNumber(string prefix, string data)
        {
            string number = @"\-*\d{3}\.\d{3}";
            string n = @"\[" + number + @"\]";

            Regex rx = new Regex(prefix + n);

            string s = rx.Match(data).Value;

            string match = new Regex(number).Match(s).Value;

            return float.Parse(match, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Same scheme with exactly two digits: N[07] gives 7, and a negative must be written as
        /// -07.
        /// </summary>
        private int GetInt(string prefix, string data)
        {
            string number = @"\-*\d{2}";
            string n = @"\[" + number + @"\]";

            Regex rx = new Regex(prefix + n);

            string s = rx.Match(data).Value;

            string match = new Regex(number).Match(s).Value;

            return int.Parse(match, CultureInfo.InvariantCulture);
        }

    }
}
