/*
 * Finds the motion compensation tool's ini file under the local application data folder and reads
 * its keyboard shortcuts for display. GetShortcuts parses the file with duplicate keys and
 * sections allowed, and adds one readable entry for each known key in the "shortcuts" section.
 * Each entry is formatted by splitting on '+' and rejoining with spaced plus signs. A key that
 * fails to read is logged and left out, and a file that cannot be read gives an empty collection.
 */
using System;
using System.Collections.Generic;
using ACToolsUtilities.Serialisation;
using System.Collections.ObjectModel;
using System.IO;
using IniParser.Model;
using System.Linq;
using IniParser.Exceptions;
using SimHub.Motion;

namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR
{
    public class OpenXRSettingsHelper
    {
        /// <summary>
        /// Installed means only that the ini file exists at the default path.
        /// </summary>
        public static bool IsInstalled() {
            return File.Exists(GetDefaultIniPath());
        }


        public static ObservableCollection<KeyValuePair<string, string>> GetShortcuts() {
            
            var res = new ObservableCollection<KeyValuePair<string, string>>();
            string iniPath = GetDefaultIniPath();
            
            if (File.Exists(iniPath)) {
                try {
                    
                    var reader = new IniFileReader();
                    reader.Parser.Configuration.AssigmentSpacer = " ";
                    reader.Parser.Configuration.AllowDuplicateKeys = true;
                    reader.Parser.Configuration.AllowDuplicateSections = true;

                    IniData content = reader.ReadFile(iniPath);


                    // Local helper that captures content and res; any exception reading or
                    // formatting one key is logged, and only that entry is dropped. Example: "a+b"
                    // becomes "a + b", and empty pieces from a doubled "++" are removed.
                    void add(string name, string key) {
                        try {
                            string s = content["shortcuts"][key];
                            //do some tweaking to primitive OpenXR format to a nice and readable format
                            s = String.Join(" + ",
                                s.Split(new char[]{'+'}, 
                                    StringSplitOptions.
                                        RemoveEmptyEntries));
                            res.Add(new KeyValuePair<string, string>(name, s));
                        }
                        catch (Exception)
                        {
                            MotionLogging.Current.Error("OpenXR shortcut " + key + " could not be read.");
                        }
                    }

                    res.Clear();
                                                           
                    // The order of these calls is the order in which the entries appear in the
                    // collection.
                    add("Activate Motion compensation", "activate");
                    add("Calibrate Motion compensation", "calibrate");
                    add("Toggle COR* overlay", "toggle_overlay");
                    add("Save Config + COR* position", "save_config");
                    add("Save Config + COR* position for the current game", "save_config_app");
                    add("Move COR* to the front", "offset_forward");
                    add("Move COR* to the back", "offset_back");
                    add("Move COR* up", "offset_up");
                    add("Move COR* down", "offset_down");
                    add("Move COR* left", "offset_left");
                    add("Move COR* right", "offset_right");
                    add("Rotate COR* left (by 1 arc degree)", "rotate_left");
                    add("Rotate COR* right (by 1 arc degree)", "rotate_right");

                }
                catch
                {
                    // Reached when the file itself cannot be read or parsed, since per-key errors
                    // are handled inside add.
                    return res;
                }                
            }

            return res;
        }

        /// <summary>
        /// Combines the per-user local application data folder with the tool's folder and file
        /// name.
        /// </summary>
        private static string GetDefaultIniPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"OpenXR-MotionCompensation\\OpenXR-MotionCompensation.ini");

        }
    }
}
