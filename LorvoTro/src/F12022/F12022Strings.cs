namespace LorvoTro.F12022
{
    /// <summary>
    /// The 2022 format numbers teams, drivers and tracks as the 2021 one: its names are
    /// F12021Strings'.
    /// </summary>
    public class F12022Strings : F12021.F12021Strings
    {
    }
}
