namespace LorvoTro.F12020
{
    /// <summary>
    /// Names of the 2020 format's team ids; drivers and tracks are numbered as in F12021Strings.
    /// </summary>
    public class F12020Strings : F12021.F12021Strings
    {
        public static new string GetTeamName(int m_teamID) => m_teamID switch
        {
            0 => "Mercedes",
            1 => "Ferrari",
            2 => "Red Bull Racing",
            3 => "Williams",
            4 => "Racing Point",
            5 => "Renault",
            6 => "AlphaTauri",
            7 => "Haas",
            8 => "McLaren",
            9 => "Alfa Romeo",
            _ => F12021.F12021Strings.GetTeamName(m_teamID)
        };
    }
}
