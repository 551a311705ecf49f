/*
 * Singleton notifier that other code can subscribe to; it is raised after the downloaded provider
 * list has been added.
 */
using System;

namespace SimHub.Licensing;

internal class UnauthorizedProviderEvents
{
    internal static UnauthorizedProviderEvents Instance { get; } = new UnauthorizedProviderEvents();

    public event EventHandler ExternalLoaded;

    internal void Raise()
    {
        ExternalLoaded?.Invoke(this, EventArgs.Empty);
    }
}
