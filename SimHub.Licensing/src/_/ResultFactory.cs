/*
 * Wraps the given text in a 맄 with kind 0 or 1 and a fixed string for that kind.
 */
namespace 맨;

internal static class ResultFactory
{
    internal static 맄 CreateFirstKind(string result)
    {
        return new 맄(0, a.l.릕(), result);
    }

    internal static 맄 CreateSecondKind(string result)
    {
        return new 맄(1, a.l.맿(), result);
    }
}
