/*
 * JSON model of one vehicle door: name, string index, open flag, progress value and stop-request
 * flag.
 */
using System;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Door
    {
        public string Name { get; set; }
        public bool Open { get; set; }
        public double Progress { get; set; }
        public bool StopRequest { get; set; }
        public string Index { get; set; }
    }
}
