// Stand-in for CSGSI's bomb event arguments (outside library, not served): the types the
// project's own bomb event delegates name.
using System;

namespace CSGSI.Events
{
    public class BombPlantedEventArgs : EventArgs
    {
    }

    public class BombDefusedEventArgs : EventArgs
    {
    }
}
