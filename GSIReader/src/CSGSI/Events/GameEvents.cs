/*
 * Declares handler signatures for bomb defused, planted and exploded events.
 */
using CSGSI.Nodes;

namespace CSGSI.Events
{
    public delegate void BombDefusedHandler(BombDefusedEventArgs e);
    public delegate void BombPlantedHandler(BombPlantedEventArgs e);
    public delegate void BombExplodedHandler();
}
