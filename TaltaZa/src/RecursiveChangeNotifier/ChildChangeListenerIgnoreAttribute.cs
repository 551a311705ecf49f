using System;

namespace TaltaZa.RecursiveChangeNotifier
{
    /// <summary>
    /// Marks a property that a listener of changes through an object tree must not follow (a
    /// back-reference to a parent or owner, which would loop).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class ChildChangeListenerIgnoreAttribute : Attribute
    {
    }
}
