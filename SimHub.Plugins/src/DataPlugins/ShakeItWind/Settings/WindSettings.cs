/*
 * Settings carrying a TOutput object created at construction; InitProfile initialises it before
 * the base profile setup runs.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class WindSettings<TOutput>: WindSettingsBase where TOutput: IWindOutput, new()
    {
        public override void InitProfile(WindProfile p)
        {
            OutputSettings.Init();
            base.InitProfile(p);
        }


        public TOutput OutputSettings { get; } = new TOutput();
    }
}
