/*
 * Callback signature carrying the new car's name and the manager that raised it.
 */
namespace GameReaderCommon
{
    public delegate void CarChangedDelegate(string newCar, IGameManager manager);
}
