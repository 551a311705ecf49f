/*
 * Parse outcomes: None, three rejection reasons, or Valid.
 */
namespace SimHub.Plugins.ExternalSims.Parser
{
    public enum ParseStatus
    {
        None,
        WrongGame,
        WrongLenght,
        WrongSignature,
        Valid,
    }
}
