/*
 * Exposes a CarManager; IGameManager inherits this, so every game manager must supply one.
 */
using GameReaderCommon.GameSettings.Car;

namespace GameReaderCommon
{
    public interface ICarManager
    { 
        CarManager CarManager {  get;  }
    }
}
