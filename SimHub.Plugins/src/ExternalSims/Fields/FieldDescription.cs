namespace SimHub.Plugins.ExternalSims.Fields
{
    /// <summary>
    /// One field as laid out in the packet: wire type, byte length, name and texts.
    /// </summary>
    public class FieldDescription
    {
        public BinaryDataType BinaryDataType { get; set; }

        public string FieldName { get; set; }

        public string FieldTitle { get; set; }

        public string Description { get; set; }

        public int Length { get; set; }
    }
}
