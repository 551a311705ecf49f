using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Marks a value that the game does not provide, so it is not offered as available data. On a
    /// member it marks that member; at assembly level it names a reader type and the value
    /// (without its "GD_" prefix) that this reader does not provide.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class NotAvailableAttribute : Attribute
    {
        public NotAvailableAttribute()
        {
        }

        public NotAvailableAttribute(Type readerType, string propertyName)
        {
            ReaderType = readerType;
            PropertyName = propertyName;
        }

        public Type ReaderType { get; }

        public string PropertyName { get; }
    }
}
