/*
 * Maps byte team codes to named teams; each explicit value starts a new run, and the members after
 * it count up by one.
 */
namespace LorvoTro.F12026.Packets
{
    public enum TeamId : byte
    {
        Mercedes = 0,
        Ferrari,
        RedBullRacing,
        Williams,
        AstonMartin,
        Alpine,
        RB,
        Haas,
        McLaren,
        Sauber,
        F1Generic = 41,
        F1CustomTeam = 104,
        Konnersport = 129,

        APXGP24 = 142,
        APXGP25 = 154,
        /// <summary>
        /// This follows APXGP25, so its value is 155, not Konnersport's 129.
        /// </summary>
        Konnersport24,
        ArtGP24 = 158,
        /// <summary>
        /// Campos24 through Invicta24 run from 159 to 168.
        /// </summary>
        Campos24,
        RodinMotorsport24,
        AIXRacing24,
        DAMS24,
        Hitech24,
        MPMotorsport24,
        Prema24,
        Trident24,
        VanAmersfoortRacing24,
        Invicta24,
        /// <summary>
        /// This run goes from 185 up to Sauber24 at 194.
        /// </summary>
        Mercedes24 = 185,
        Ferrari24,
        RedBullRacing24,
        Williams24,
        AstonMartin24,
        Alpine24,
        RB24,
        Haas24,
        McLaren24,
        Sauber24
    }
}
