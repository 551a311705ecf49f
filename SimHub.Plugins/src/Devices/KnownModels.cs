/*
 * Named device models, with None as the zero default when there is no model.
 */
namespace SimHub.Plugins.Devices
{
    public enum KnownModels
    {
        None,

        WheelTonyKanaan,

        ForteGT,

        ForteSmall,

        Invicta,

        LaPrimaGT,

        LaPrimaSmall
    }
}
