namespace 맨;

/// <summary>
/// What ResultFactory builds: a result text with its kind (0 or 1) and that kind's label.
/// </summary>
internal class 맄
{
    internal readonly int Kind;

    internal readonly string Label;

    internal readonly string Result;

    internal 맄(int kind, string label, string result)
    {
        Kind = kind;
        Label = label;
        Result = result;
    }
}
