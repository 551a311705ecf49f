/*
 * Subclass of FlightSimulatorManager with an empty constructor, so all behaviour comes from the
 * base class.
 */
namespace GSIReader.FlightSimulator
{
    public class FlightSimulatorManager24 : FlightSimulatorManager
    {
        public FlightSimulatorManager24()
        {

        }
    }
}
