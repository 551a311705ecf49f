/*
 * Adds an active flag, a read-only OutputStatus, gain stepping up and down with a readout, and an
 * Update fed with game data and correction settings on top of the enable switch.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public interface IWindSettings : IWindActivation
    {
        bool IsActive { get; set; }

        OutputStatus OutputStatus { get; }

        void DecreaseGain();
        void IncreaseGain();

        double GetGain();

        void Update(GameData d, CorrectionSettings correctionSettings);
    }
}
