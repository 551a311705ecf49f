/*
 * Signature for handlers told that an exception occurred on one typed pipe connection.
 */
using System;

namespace NamedPipeWrapper
{
    public delegate void ConnectionExceptionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection,
        Exception exception)
        where TRead : class
        where TWrite : class;
}
