/*
 * Contract returning remaining fuel in laps; IGameManager holds one as FuelStatisticsProvider.
 */
namespace GameReaderCommon
{
    public interface IFuelStatisticsProvider
    {
        double GetFuelRemainingLaps();
    }
}
