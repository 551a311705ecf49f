/*
 * Registers controller connection and controller mapping as required review steps each time this
 * single-port SMC3 V2 output is constructed, using the one-port settings type.
 */
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3OutputV2Single : SMC3OutputV2<SMC3_V2OutputSettings>
    {
        public SMC3OutputV2Single()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);                        
        }
    }
}
