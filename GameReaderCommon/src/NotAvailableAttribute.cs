using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Marks a value that the game does not provide, so it is not offered as available data. On a
    /// member it marks that member; at assembly level it names a reader type and the value
    /// (without its "GD_" prefix) that this reader does not provide; nothing reads the two, so
    /// they are not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class NotAvailableAttribute : Attribute
    {
        public NotAvailableAttribute()
        {
        }

        public NotAvailableAttribute(Type readerType, string propertyName)
        {
        }
    }
}
