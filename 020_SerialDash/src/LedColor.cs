namespace SerialDash
{
    /// <summary>
    /// The values do not follow declaration order: None is 2 and Yellow is 3.
    /// </summary>
    public enum LedColor
    {
        Green = 0,
        Red = 1,
        Yellow = 3,
        None = 2
    }
}
