/*
 * Caches parsed iRacing session info. DeserialiseSessionInfo reparses only when the text or the
 * update counter differs from the previous call. Otherwise it returns the same SessionData object
 * again.
 */
using iRacingSDK;

namespace IRacingReader
{
    public class BufferedDeserializer
    {
        string? oldsessionInfoString = null;
        int oldsessionInfoUpdate;
        iRacingSDK.SessionData? oldsessionData;
        public iRacingSDK.SessionData? DeserialiseSessionInfo(string sessionInfoString, int sessionInfoUpdate)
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
