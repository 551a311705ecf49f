/*
 * JSON model holding mission statistics as a list of untyped elements.
 */
using System.Collections.Generic;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Statistics
    {
        public List<object> Elements { get; set; }
    }
}
