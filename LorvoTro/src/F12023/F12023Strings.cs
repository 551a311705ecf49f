namespace LorvoTro.F12023
{
    /// <summary>
    /// The 2023 format numbers teams, drivers and tracks as the 2021 one: its names are
    /// F12021Strings'.
    /// </summary>
    public class F12023Strings : F12021.F12021Strings
    {
    }
}
