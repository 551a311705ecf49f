/*
 * Subclass of WRCManager with an empty constructor, so all behaviour is inherited.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using TaltaZa;

namespace GSIReader.WRC
{
    public class WRC10Manager : WRCManager
    {
        public WRC10Manager()
        {
        }
    }
}
