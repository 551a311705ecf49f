/*
 * Signature for internal handlers receiving the exception a worker failed with.
 */
using System;

namespace NamedPipeWrapper.Threading
{
    internal delegate void WorkerExceptionEventHandler(Exception exception);
}
