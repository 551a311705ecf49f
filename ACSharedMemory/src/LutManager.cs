/*
 * Loads lookup tables for a car's electronics, such as ABS, and caches them by table type and car
 * name. The section named by lutType in electronics.ini points with its CURVE key to a table file.
 * That file is read through ACDHelper.ReadDataFile and parsed into integer-to-double pairs. A
 * missing file, missing section or failure caches an empty table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ACSharedMemory
{
    public static class LutManager
    {
        static Dictionary<string, Dictionary<int, double>> Values = new Dictionary<string, Dictionary<int, double>>();

        public static Dictionary<int,double> GetLut(string lutType, string carname, string gamePath)
        {
            // Built before ABS may be redirected to ABS_V2, so the result is cached under the name
            // the caller asked for.
            var key = lutType + "|" + carname;

            var res = new Dictionary<int, double>();

            if (Values.ContainsKey(key))
                return Values[key];

            try { 
                var ai = ACDHelper.ReadDataFile("electronics.ini", carname, gamePath);
                if (ai != null)
                {
                    ACToolsUtilities.Serialisation.IniFileReader reader = new ACToolsUtilities.Serialisation.IniFileReader();
                    reader.Parser.Configuration.AssigmentSpacer = "";
                    
                    var data = reader.ReadData(ai);

                    // Cars without an [ABS] section are looked up in [ABS_V2] instead.
                    if (lutType == "ABS")
                        lutType = data.Sections.ContainsSection(lutType) ? lutType : "ABS_V2";

                    if (data.Sections.ContainsSection(lutType))
                    {
                        if (data.Sections[lutType].ContainsKey("CURVE") && !string.IsNullOrWhiteSpace(data.Sections[lutType]["CURVE"]))
                        {
                            var lut = ACDHelper.ReadDataFile(data.Sections[lutType]["CURVE"], carname, gamePath);
                            if (lut != null)
                            {
                                res = GetLut(lut);
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                SimHub.Logging.Current.Error(ee.ToString());

            }


            // An empty result is cached as well, so a car without a table is not read again.
            Values[key] = res;

            return res;

        }

        /// <summary>
        /// Parses lines of the form "x|y", for example "20|0.85" becomes key 20 with value 0.85.
        /// Lines without "|" are skipped. A repeated key makes Add throw, and the caller then logs
        /// the error and keeps an empty table.
        /// </summary>
        private static Dictionary<int, double> GetLut(string content)
        {
            var res = new Dictionary<int, double>();

            if (content != null)
            {
                foreach (var values in content
                                        .Split(new [] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                                        .Where(i=> i != null && i.Contains("|"))
                                        .Select(i=> i.Trim().Split('|')))
                {
                    // The value is parsed with the invariant culture, so "." is always the decimal
                    // point.
                    res.Add(int.Parse(values[0]), double.Parse(values[1], CultureInfo.InvariantCulture));
                }

            }

            return res;
        }
    }
}
