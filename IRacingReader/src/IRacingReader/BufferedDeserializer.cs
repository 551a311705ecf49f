/*
 * Caches the last deserialised session data and calls DataFeed.DeserialiseSessionInfo only when
 * the raw session string or its update counter differs from the previous call, so repeated calls
 * with unchanged input return the same SessionData object.
 */
using iRacingSDK;

namespace IRacingReader
{
    public class BufferedDeserializer
    {
        private string oldsessionInfoString = null;
        private int oldsessionInfoUpdate;
        private SessionData oldsessionData = null;

        public SessionData DeserialiseSessionInfo(string sessionInfoString, int sessionInfoUpdate)
        {
            if (sessionInfoString != oldsessionInfoString || sessionInfoUpdate != oldsessionInfoUpdate)
            {
                oldsessionInfoString = sessionInfoString;
                oldsessionInfoUpdate = sessionInfoUpdate;
                oldsessionData = DataFeed.DeserialiseSessionInfo(ref sessionInfoString, sessionInfoUpdate, false);
            }

            return oldsessionData;
        }
    }
}
