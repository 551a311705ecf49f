/*
 * Contract for a pipe client that is built with a parameterless constructor, attached to a named
 * pipe through Init, and disposable.
 */
using System;

namespace SimHub.BitmapDisplay.Core
{
    public interface IPipeClient : IDisposable
    {
        void Init(string pipename);
    }
}
