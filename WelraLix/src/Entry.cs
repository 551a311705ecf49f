/*
 * Holds one resource key and its text; the key is fixed after construction, while ResXWrapper
 * edits Value in place.
 */
namespace WelraLix
{
    public class Entry
    {
        public Entry(string key, string value)
        {
            Key     = key;
            Value   = value;
        }

        public string Key
        {
            get; private set;
        }

        public string Value
        {
            get; set;
        }
    }
}
