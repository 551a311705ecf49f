namespace LorvoTro.F12018
{
    /// <summary>
    /// Names of the 2018 format's team ids; drivers and tracks are numbered as in F12021Strings.
    /// </summary>
    public class F12018Strings : F12021.F12021Strings
    {
        public static new string GetTeamName(int m_teamID) => m_teamID switch
        {
            0 => "Mercedes",
            1 => "Ferrari",
            2 => "Red Bull Racing",
            3 => "Williams",
            4 => "Force India",
            5 => "Renault",
            6 => "Toro Rosso",
            7 => "Haas",
            8 => "McLaren",
            9 => "Sauber",
            _ => F12021.F12021Strings.GetTeamName(m_teamID)
        };
    }
}
