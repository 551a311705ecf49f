/*
 * Feeds one tyre's wear reading into a Nextion text component. The settings pick the tyre, the
 * decimal precision and whether a percent sign follows, and a single provider writes the formatted
 * text to the txt property.
 */
namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    using System.Collections.Generic;

    using GameReaderCommon;

    using NextionCommon.HMI;

    using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;

    using TaltaZa.Extensions;

    public class TyresWearRole : RoleBase<TyrePositionSettings, TyresWearRoleEditor>
    {
        public double? GetValue(StatusDataBase newdata)
        {
            // A tyre setting outside the four listed positions gives null, which the provider
            // later turns into 0.
            return this.SettingsInstance.TyrePosition switch
            {
                Tyres.FrontLeft => (double)newdata.TyreWearFrontLeft,
                Tyres.FrontRight => (double)newdata.TyreWearFrontRight,
                Tyres.RearLeft => (double)newdata.TyreWearRearLeft,
                Tyres.RearRight => (double)newdata.TyreWearRearRight,
                _ => null,
            };
        }

        public override IEnumerable<NextionComponentType> AllowedTypes
        {
            get
            {
                yield return NextionComponentType.Text;
            }
        }

        public override string GetTitle()
        {
            return "Tyre wear";
        }

        string PostText()
        {
            if (this.SettingsInstance.AppendUnit)
            {
                return "%";
            }

            return "";
        }

        public override IEnumerable<IRoleValueProvider> GetValueProviders()
        {
            // The lambda reads the plugin manager's latest data each time the provider is invoked,
            // not a snapshot taken when the provider was created.
            yield return new FuncRoleValueProvider<string>("txt", 
                () =>
                {
                    // With no game running, the text is a bare 0 plus the optional unit, without
                    // formatting to the chosen precision.
                    if (!PluginManager.Instance.LastData.GameRunning)
                    {
                        return "0" + this.PostText();
                    }

                    return this.GetValue(PluginManager.Instance.LastData.NewData).GetValueOrDefault().ToPrecisionString(this.SettingsInstance.Precision, false) + this.PostText();
                });
        }        
    }
}
