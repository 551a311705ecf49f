/*
 * Signature for handlers receiving an exception from a pipe, with no connection argument.
 */
using System;

namespace NamedPipeWrapper
{
    public delegate void PipeExceptionEventHandler(Exception exception);
}
