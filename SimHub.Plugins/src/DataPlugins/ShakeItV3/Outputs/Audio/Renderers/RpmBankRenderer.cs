/*
 * Turns an RPM effect into parameters for an engine sound bank. It picks the bank from the
 * output's engine mode and derives the Load, RPM and CutOff values and a pitch from the effect's
 * state and the RPMSoundEffectContainer settings.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers
{
    public class RpmBankRenderer : BankRenderer
    {
        public RpmBankRenderer(RPMEffect rpmEffect, RpmBankOutput rpmBankOutput, EffectsContainerBase container) : base(rpmEffect, container)
        {
            RpmEffect = rpmEffect;
            RpmBankOutput = rpmBankOutput;
        }

        public RPMEffect RpmEffect { get; }

        public RpmBankOutput RpmBankOutput { get; }

        public override string GetBankName()
        {
            return $"event:/Vehicles/Car Engine {RpmBankOutput.EngineMode}";
        }

        public override Dictionary<string, float> GetParameters()
        {
            // Below 350 RPM, Load and RPM are sent as zero, while CutOff still comes from the
            // container.
            if (RpmEffect.CurrentRpm < 350) return EmptyEffect();

            double rpm = RpmEffect.CurrentRpm;
            float load = (float)RpmEffect.GlobalAccelerationG.Clamp(0, 1);
            // In neutral the gas is 0. Otherwise it is throttle times (1 − clutch), squared; for
            // example, 0.8 and 0.5 give 0.4² = 0.16.
            double gas = RpmEffect.IsNeutral ? 0 : Math.Pow(RpmEffect.CurrentThrottle * (1 - RpmEffect.CurrentClutch), 2);

            if (RpmEffect.LastOutput > 80)
            {
                // When the last output is above 80, the gas is scaled by a factor mapped from 1 at
                // 80 down to 0.8 at 100.
                double wheelSpinSensitivity = (RpmEffect.LastOutput).Map(80, 100, 1, 0.8, true);
                gas = gas * wheelSpinSensitivity;
            }

            if (RpmEffect.MaxRPM > 10000)
            {
                // Rescales the RPM so that the range tops out at 10000; for example, 6000 out of a
                // 12000 maximum becomes 5000.
                rpm = rpm * 10000 / RpmEffect.MaxRPM;
            }


            // Takes the larger of gas and load and multiplies it by LoadSensitivity × 1.5 / 100;
            // gas 0.5 with sensitivity 100 gives 0.75. Container must be an
            // RPMSoundEffectContainer.
            var finalLoad = (float)new[] { gas, load }.Max() * ((float)(Container as RPMSoundEffectContainer).LoadSensitivity * 1.5f) / 100;

            return MakeEffect(finalLoad, (float)rpm);
        }

        Dictionary<string, float> MakeEffect(float load, float rpm)
        {
            return new Dictionary<string, float>()
            {
                { "Load", load },
                { "RPM", (float)rpm },
                { "CutOff", (float)(Container as RPMSoundEffectContainer).CutOff }
            };
        }

        Dictionary<string, float> EmptyEffect()
        {
            return MakeEffect(0, 0);
        }

        public override float GetPitch()
        {
            // PitchOffset is a percentage, so an offset of 10 gives a pitch of 1.1.
            return 1 + (Container as RPMSoundEffectContainer).PitchOffset / 100f;
        }
    }
}
