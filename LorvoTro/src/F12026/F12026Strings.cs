namespace LorvoTro.F12026
{
    /// <summary>
    /// The 2026 format numbers teams and tracks as the 2024 one: its names are F12024Strings'.
    /// </summary>
    public class F12026Strings : F12024.F12024Strings
    {
    }
}
