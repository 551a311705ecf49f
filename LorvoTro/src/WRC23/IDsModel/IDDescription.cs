using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace LorvoTro.WRC23.IDsModel
{
    /// <summary>
    /// The game's table of vehicle, location and route ids (readme/ids.json in its telemetry
    /// folder), used to name what a session update gives by number.
    /// </summary>
    public class IDDescription
    {
        public static string DescriptionsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "WRC", "telemetry", "readme", "ids.json");

        public List<VehicleDescription> vehicles = new List<VehicleDescription>();
        public List<IdName> locations = new List<IdName>();
        public List<IdName> routes = new List<IdName>();

        /// <summary>
        /// Reads the table; a missing or unreadable file gives an empty one, so every lookup
        /// returns null.
        /// </summary>
        public static IDDescription GetDescriptions()
        {
            try
            {
                if (File.Exists(DescriptionsPath))
                    return JsonConvert.DeserializeObject<IDDescription>(File.ReadAllText(DescriptionsPath)) ?? new IDDescription();
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error("WRC : could not read " + DescriptionsPath, ex);
            }
            return new IDDescription();
        }

        public VehicleDescription GetVehicle(int id) => vehicles?.FirstOrDefault(i => i.id == id);

        public IdName GetLocation(int id) => locations?.FirstOrDefault(i => i.id == id);

        public IdName GetRoute(int id) => routes?.FirstOrDefault(i => i.id == id);
    }

    public class IdName
    {
        public int id;
        public string name;
    }

    public class VehicleDescription : IdName
    {
        /// <summary>
        /// True for a car the player built, which has no fixed name.
        /// </summary>
        public bool builder;
    }
}
