/*
 * Signature for handlers receiving one message of type TRead from a pipe connection.
 */
namespace NamedPipeWrapper
{
    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection,
        TRead message)
        where TRead : class
        where TWrite : class;
}
