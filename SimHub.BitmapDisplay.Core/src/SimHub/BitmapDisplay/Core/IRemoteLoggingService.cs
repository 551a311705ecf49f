/*
 * Contract for a service that raises log messages as plain strings.
 */
namespace SimHub.BitmapDisplay.Core
{
    public interface IRemoteLoggingService
    {
        event MessageDelegate LoggingMessage;
    }
}
