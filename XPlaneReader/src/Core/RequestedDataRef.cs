/*
 * Holds the name of one data reference that a client asks to have published.
 */
namespace XPlaneReader.Core
{
    public class RequestedDataRef
    {
        public string Name { get; set; }

        public RequestedDataRef(string name)
        {
            Name = name;
        }
    }
}
