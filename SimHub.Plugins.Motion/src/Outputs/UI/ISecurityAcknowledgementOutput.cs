namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Output settings that ask the user to accept a safety notice before the output runs (SecurityAcknowledgmentContainer
    /// sets SecurityAcknowledgementAccepted on Continue). Written from its caller.
    /// </summary>
    public interface ISecurityAcknowledgementOutput
    {
        bool SecurityAcknowledgementAccepted { get; set; }
    }
}
