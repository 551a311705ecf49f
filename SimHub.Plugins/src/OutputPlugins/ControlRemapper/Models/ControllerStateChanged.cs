/*
 * Event data giving the source controller mapping whose state changed and whether the change came
 * from the initial load.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
   public class ControllerStateChanged : EventArgs
   {
      public ControllerStateChanged(ControllerSourceMapping controllerSourceMapping, bool isInitialLoad)
      {
         ControllerSourceMapping = controllerSourceMapping;
         IsInitialLoad = isInitialLoad;
      }

      public ControllerSourceMapping ControllerSourceMapping { get; }
      public bool IsInitialLoad { get; }
   }
}
