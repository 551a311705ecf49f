/*
 * An exception type that carries only a message.
 */
using System;

namespace SimHub.Plugins
{
  public class OutOfDatePluginException : Exception
  {
    public OutOfDatePluginException(string message)
      : base(message)
    {
    }
  }
}
