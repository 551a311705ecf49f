/*
 * Describes a recorded session file for the analyzer. Kept is stored on disk as an empty marker
 * file named FileName plus ".keep", so its value survives restarts and follows changes made
 * outside the program.
 */
using System.IO;
using PropertyChanged;
using SimHub.Plugins.Motion.Binary.Serializer;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.UI;

[AddINotifyPropertyChangedInterface]
public class Record
{
    public string FileName { get; set; }
    public SessionRecord SessionRecord { get; set; }
    public bool IncludeInAnalysis { get; set; }
    public bool Kept
    {
        get => File.Exists(FileName + ".keep");
        set
        {
            // The setter does nothing when the marker already matches, and otherwise creates or
            // deletes it.
            if (Kept == value)
                return;

            if (value == false)
            {
                if (File.Exists(FileName + ".keep"))
                    File.Delete(FileName + ".keep");
            }
            else
            {
                if (!File.Exists(FileName + ".keep"))
                    File.WriteAllText(FileName + ".keep", "");
            }
        }
    }
}
