/*
 * JSON model for one vehicle control in Vehicle.Buttons. It holds names and descriptions, a
 * tooltip, the current State with the possible States and Actions, bone names, type, click action
 * and two numeric values.
 */
using System;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Button
    {
        public string Name { get; set; }
        public string ToolTip { get; set; }
        public string State { get; set; }
        public string[] Actions { get; set; }
        public String[] States { get; set; }
        public string BoneName { get; set; }
        public string BoneName2 { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Type { get; set; }
        public string ClickAction { get; set; }
        public double ValueX { get; set; }
        public double ValueY { get; set; }
    }
}
