/*
 * Byte track codes; the numbers skipped between explicit values have no name, so casting them
 * gives an unnamed enum value.
 */
namespace LorvoTro.F12026.Packets
{
    public enum TrackId : byte
    {
        Melbourne = 0,
        Shanghai = 2,
        /// <summary>
        /// Sakhir through Silverstone take 3 to 7, and Austria ends that later run at 17.
        /// </summary>
        Sakhir,
        Catalunya,
        Monaco,
        Montreal,
        Silverstone,
        Hungaroring = 9,
        Spa,
        Monza,
        Singapore,
        Suzuka,
        AbuDhabi,
        Texas,
        Brazil,
        Austria,
        Mexico = 19,
        Baku,
        Zandvoort = 26,
        Imola,
        Jeddah = 29,
        Miami,
        LasVegas,
        Losail,

        /// <summary>
        /// The reverse layouts run from 39 to 41.
        /// </summary>
        SilverstoneReverse = 39,
        AustriaReverse,
        ZandvoortReverse,
    }
}
