// Written for the Nextion plugin: the structure of a Nextion HMI project as the template
// files describe it (the .hmiStruct file beside the screen's .tft): its pages, their components and
// touch hot spots. The mapping (NextionMapping) and the page parsers read it.
using System.Collections.Generic;
using TaltaZa;

namespace NextionCommon.HMI
{
    /// <summary>
    /// The pages of one HMI project, read from its .hmiStruct file (JSON).
    /// </summary>
    public class HMIStruct
    {
        public List<HMIPage> Pages { get; set; } = new List<HMIPage>();

        public static HMIStruct Fromfile(string file)
        {
            return file.FromJsonFile<HMIStruct>() ?? new HMIStruct();
        }
    }

    /// <summary>
    /// A page of the screen: its id (as given to the "page" instruction) and name.
    /// </summary>
    public class HMIPage
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<HMIComponent> Components { get; set; } = new List<HMIComponent>();

        public List<HMIHotSpot> HotSpots { get; set; } = new List<HMIHotSpot>();
    }

    /// <summary>
    /// A component of a page: its id on the page (as touch events report it) and name; a global
    /// component is addressed with its page name ("page1.t0").
    /// </summary>
    public class HMIComponent
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Global { get; set; }

        public NextionComponentType Type { get; set; }
    }

    /// <summary>
    /// A touch area of a page (screen pixels) and the action it runs.
    /// </summary>
    public class HMIHotSpot
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int W { get; set; }

        public int H { get; set; }

        public string Action { get; set; }
    }

    public enum NextionComponentType
    {
        Other,
        Text,
        Number,
        ProgressBar,
        Gauge,
        Picture,
        Waveform,
        Button
    }
}
