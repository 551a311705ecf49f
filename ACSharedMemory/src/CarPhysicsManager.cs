/*
 * Reads gear shift points and gear count for a car and caches them by car name. Data comes through
 * ACDHelper.ReadDataFile, which prefers the loose data folder over data.acd. Shift points come
 * from the [GEARS] section of ai.ini and the gear count from [GEARS] of drivetrain.ini.
 */
using ACToolsUtilities.Serialisation;

using IniParser.Model;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ACSharedMemory
{
    /// <summary>
    /// Fields left unset because a file or key is missing stay at 0.
    /// </summary>
    public class CarPhysic
    {
        public double GearUp { get; set; }
        public double GearDown { get; set; }
        public int GearCount { get; set; }
    }

    public static class CarPhysicsManager
    {
        /// <summary>
        /// Drops a trailing ";" comment and surrounding spaces, for example "7200 ; rpm" becomes
        /// "7200".
        /// </summary>
        private static string Clean(string input)
        {
            return input.Split(';').First().Trim();
        }

        /// <summary>
        /// Keyed by car name only, so the first gamePath used for a car decides its cached values.
        /// </summary>
        static Dictionary<string, CarPhysic> Values = new Dictionary<string, CarPhysic>();
        /// <summary>
        /// Every call after the first for a car returns the same cached object, including one
        /// filled only partly.
        /// </summary>
        public static CarPhysic GetPhysic(string carname, string gamePath)
        {
            var key = carname;
            CarPhysic res = null;

            if (Values.ContainsKey(key))
                return Values[key];

            // A parse or read failure is logged. The object built so far is still cached and
            // returned, so values read before the failure are kept and the rest stay 0.
            try
            {
                res = new CarPhysic();

                var ai = ACDHelper.ReadDataFile("ai.ini", carname, gamePath);
                if (ai != null)
                {
                    IniFileReader reader = new IniFileReader();
                    reader.Parser.Configuration.AssigmentSpacer = "";
                    // Set together with Clean, because values may still carry inline ";" comments.
                    reader.Parser.Configuration.CommentString = ";"; 

                    var data = reader.ReadData(ai);
                    if (data.Sections.ContainsSection("GEARS"))
                    {
                        var values = data.Sections["GEARS"];
                        if (values.ContainsKey("UP"))
                            res.GearUp = double.Parse(Clean(values["UP"]));

                        if (values.ContainsKey("DOWN"))
                            res.GearDown = double.Parse(Clean(values["DOWN"]));
                    }
                }

                var dt = ACDHelper.ReadDataFile("drivetrain.ini", carname, gamePath);
                if (dt != null)
                {
                    IniFileReader reader2 = new IniFileReader();
                    reader2.Parser.Configuration.AssigmentSpacer = "";
                    reader2.Parser.Configuration.CommentString = ";";

                    var data = reader2.ReadData(dt);

                    if (data.Sections.ContainsSection("GEARS"))
                    {
                        var values = data.Sections["GEARS"];
                        if (values.ContainsKey("COUNT"))
                            res.GearCount = int.Parse(Clean(values["COUNT"]));

                    }
                }


             
            }
            catch (Exception ee)
            {
                SimHub.Logging.Current.Error(ee.ToString());

            }


            Values[key] = res;

            return res;

        }
    }
}
