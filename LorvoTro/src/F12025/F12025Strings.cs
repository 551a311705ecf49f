namespace LorvoTro.F12025
{
    /// <summary>
    /// The 2025 format numbers teams and tracks as the 2024 one: its names are F12024Strings'.
    /// </summary>
    public class F12025Strings : F12024.F12024Strings
    {
    }
}
