/*
 * Reads engine speed and maximum rpm from the packet and reports the engine as on and started, yet
 * turns the RPM feedback capability off.
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(TDUSCInstallManager))]
    public class TDUSCManager : KTManager
    {
        protected override double GD_Rpms() => NewData.Raw.EngineRevs;

        [NotAvailable]
        protected override int GD_EngineIgnitionOn() => 1;

        [Computed]
        protected override int GD_EngineStarted() => 1;

        protected override double GD_MaxRpm() => NewData.Raw.MaxRpm;

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            var fc = base.GD_GetFeedbackCapabilities(contextual);
            fc.RPM = false;
            return fc;
        }
    }
}
