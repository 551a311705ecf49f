using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CSGSI
{
    /// <summary>
    /// Delegate which is used to OnNewGameState events.
    /// </summary>
    public delegate void NewGameStateHandler(GameState gs);
}
