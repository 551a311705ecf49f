/*
 * Gives typed access to the untyped value in the base class, records T as its type and starts at
 * default(T).
 */
namespace SimHub.Plugins
{
    public sealed class AttachedProperty<T> : AttachedPropertyBase
    {
        public AttachedProperty()
        {
            type = typeof(T);
            Value = default(T);
        }

        public T Value
        {
            get
            {
                // The cast throws if RawValue was set directly to a value that is not a T.
                return (T)RawValue;
            }
            set
            {
                RawValue = value;
            }
        }
    }
}
