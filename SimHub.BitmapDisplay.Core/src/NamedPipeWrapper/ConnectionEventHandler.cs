/*
 * Signature for handlers notified about a single typed named-pipe connection.
 */
namespace NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class
        where TWrite : class;
}
