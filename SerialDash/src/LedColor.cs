namespace SerialDash
{
    /// <summary>
    /// The values do not follow declaration order: Off is 2 and Yellow is 3.
    /// </summary>
    public enum LedColor
    {
        Green = 0,
        Red = 1,
        Yellow = 3,
        Off = 2
    }
}
