/*
 * Signature for internal handlers notified, with no arguments, when a worker succeeds.
 */
namespace NamedPipeWrapper.Threading
{
    internal delegate void WorkerSucceededEventHandler();
}
