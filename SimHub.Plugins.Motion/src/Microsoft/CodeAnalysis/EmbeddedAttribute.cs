/*
 * An empty, sealed marker attribute with no data. The NullableAttribute, NullableContextAttribute
 * and RefSafetyRulesAttribute classes in this document each apply it to themselves.
 */
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Being internal, the marker is visible only inside this assembly. AttributeUsage lets it go
    /// on types and members, but not on assemblies, modules or parameters.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Struct |
        global::System.AttributeTargets.Enum |
        global::System.AttributeTargets.Constructor |
        global::System.AttributeTargets.Method |
        global::System.AttributeTargets.Property |
        global::System.AttributeTargets.Field |
        global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Interface |
        global::System.AttributeTargets.Delegate)]
    internal sealed class EmbeddedAttribute : global::System.Attribute { }
}
