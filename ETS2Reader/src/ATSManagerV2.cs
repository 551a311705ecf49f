/*
 * Declares an ETS2ManagerV2 subclass with no members of its own, and a TelemetryEx holder that
 * pairs an SCSTelemetry sample with an Ets2Telemetry one.
 */
using GameReaderCommon;
using ETS2Reader;
using Ets2SdkClient;
using SCSSdkClient.Object;

namespace ETS2Reader
{
    [GamePakInstallManager("_Addons\\GamePlugins\\EuroTruckSimulator2\\install.pak")]
    public class ATSManagerV2 : ETS2ManagerV2
    {

    }

    public class TelemetryEx
    {
        [ExposeName("")]
        public SCSTelemetry Telemetry;

        [ExposeName("")]
        [Hidden] // Otherwise we'll serialise too much
        public Ets2Telemetry Legacy;
    }
}
