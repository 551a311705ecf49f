/*
 * Locates the running Assetto Corsa process and its install folder, and builds car and track
 * descriptions from that folder. GetGameProcess caches the found process in static state and
 * rescans at most every two seconds while none is known. GetAsettoCorsaPath builds on it by
 * caching the executable's directory until the process disappears. The car and track helpers then
 * pass that directory, together with values from the game's shared-memory info or race.ini, to
 * CarDesc and TrackDesc.
 */
using ACSharedMemory.Models.Car;
using ACSharedMemory.Models.Track;
using ACToolsUtilities.Serialisation;
using IniParser.Model;
using SimHub;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TaltaZa;

namespace ACSharedMemory
{
    public class ACHelper
    {
        /// <summary>
        /// Searched in this order, so when several variants run at once the first name in the list
        /// is the one picked.
        /// </summary>
        private static string[] acProcessNames = new string[] { "acs", "acs_x86", "acs_pro", "acs_dmm" };

        /// <summary>
        /// Cleared by the Exited handler, which makes the next GetGameProcess call search again.
        /// </summary>
        public static Process lastprocess;
        /// <summary>
        /// Starts at DateTime.MinValue, so the very first call searches straight away.
        /// </summary>
        private static DateTime lastCheck;
        private static string lastpath = null;
        public static CarDesc GetCarData(StaticInfo info)
        {
            return CarDesc.FromModel(GetAsettoCorsaPath(), info.CarModel);
        }

        /// <summary>
        /// Reads the car model from the [RACE] section of race.ini in the user's Documents folder,
        /// and returns null when that file is absent.
        /// </summary>
        public static CarDesc GetCarDataFromGameSettings()
        {
            var parser = new IniFileReader();
            parser.Parser.Configuration.AssigmentSpacer = "";
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"Assetto Corsa", "cfg", "race.ini");

            if (!FileOP.Exists(file))
                return null;
            var data = parser.SafeReadFile(file);

            string model = data["RACE"]["MODEL"];
            string modelconfig = null;

            if (data["RACE"].ContainsKey("MODEL_CONFIG"))
                modelconfig = data["RACE"]["MODEL_CONFIG"];

            return CarDesc.FromModel(GetAsettoCorsaPath(), model);
        }

        /// <summary>
        /// Keeps the raw track and layout codes reported by the game alongside the resolved
        /// description.
        /// </summary>
        public static TrackDesc GetCurrentTrack(StaticInfo info)
        { 
            var t =TrackDesc.GetFromAPI(info, GetAsettoCorsaPath());
            t.AsReportedTrackCode = info.Track;
            t.AsReportedTrackConfig = info.TrackConfiguration;

            return t;
        }
        

        public static CarDesc GetCarData(string ACPath, StaticInfo info)
        {
            return CarDesc.FromModel(ACPath, info.CarModel);

        }

        /// <summary>
        /// Takes the track from the game's settings under ACPath rather than from info.
        /// </summary>
        public static TrackDesc GetCurrentTrack(string ACPath, StaticInfo info)
        {
            return TrackDesc.GetFromGameSettings(ACPath);
        }

        public static bool IsProcessRunning()
        {
            return GetAsettoCorsaPath()!=null;
        }

        /// <summary>
        /// The directory is resolved only once per process lifetime: it is cleared whenever no
        /// process is found and looked up again on the next call that finds one.
        /// </summary>
        public static string GetAsettoCorsaPath()
        {
            var p = GetGameProcess();
            if (p == null)
                lastpath = null;
            else if (lastpath == null)
                lastpath = Path.GetDirectoryName(FindProcessPath(p.Id));

            return lastpath;
        }

        private static Process GetProcess(IEnumerable<ProcessResult?> processes, string name)
        {
            // FirstOrDefault yields null when nothing matches, which HasValue turns into a null
            // result.
            var p = processes.FirstOrDefault(i => i.Value.ProcessName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return p.HasValue ? p.Value.GetProcess() : null;
        }

        public static Process GetGameProcess()
        {
            // While a process is cached, no search runs. Otherwise a search runs only when two
            // seconds have passed since the last one.
            if (lastprocess == null && DateTime.UtcNow > lastCheck.AddMilliseconds(2000)) 
            {
                Current.Debug("Searching for AC process");

                var allprocess=FastProcessHelper.GetProcesses(new HashSet<string>(acProcessNames)).ToList();

                foreach (var name in acProcessNames)
                {
                    lastprocess = GetProcess(allprocess, name);

                    if (lastprocess != null)
                    {
                        Current.Info("AC process found");
                        // Exited is only raised when EnableRaisingEvents is set.
                        lastprocess.EnableRaisingEvents = true;
                        lastprocess.Exited += (a, b) =>
                        {
                            Current.Info("AC process exited");
                            lastprocess = null;
                        };
                        break;
                    }

                }

                // Stamped after every search, whether or not it succeeds, so a failed search
                // delays the next one by two seconds.
                lastCheck = DateTime.UtcNow;
                if (lastprocess == null)
                    Current.Debug("AC process not found");
            }
            return lastprocess;
        }

        private static string FindProcessPath(int pid)
        {
            return ProcessInfos.GetProcessPath(pid);
        }
    }
}
