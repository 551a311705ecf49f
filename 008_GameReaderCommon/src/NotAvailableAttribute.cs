using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Marks a value that the game does not provide, so it is not offered as available data.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class NotAvailableAttribute : Attribute
    {
    }
}
