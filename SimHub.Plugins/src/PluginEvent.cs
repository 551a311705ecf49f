/*
 * Holds a single public Hidden flag, which defaults to false.
 */
using GameReaderCommon;
using TaltaZa;
using WelraLix;
using TaltaZa.Extensions;

namespace SimHub.Plugins
{
    public class PluginEvent
    {
        public bool Hidden = false;
    }
}
