/*
 * JSON model of the /Mission response: the stop list, the current, next and last-reached stops
 * with their indices, passenger counts, check-in flags and statistics.
 */
namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Mission
    {
        public string MissionClassName { get; set; }
        /// <summary>
        /// Starts as 50 default Stop values. If the JSON has no Stops property, these empty entries
        /// remain.
        /// </summary>
        public Stop[] Stops { get; set; } = new Stop[50];
        public Stop CurrentStop { get; set; }
        public long CurrentStopIndex { get; set; }
        public Stop NextStop { get; set; }
        public long NextStopIndex { get; set; }
        public Stop LastStopReached { get; set; }
        public long LastStopReachedIndex { get; set; }
        public bool StartStopReached { get; set; }
        public bool DestinationStopReached { get; set; }
        public long PassengersAtCurrentStopCount { get; set; }
        public long PassengersAtCurrentStop { get; set; }
        public long CurrentCheckedPassengers { get; set; }
        public bool IsInCheckInMode { get; set; }
        public bool IsCheckInMode { get; set; }
        public Statistics Statistics { get; set; }
    }
}
