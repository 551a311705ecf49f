/*
 * Holds the left-right and top-bottom shifts and a ScreenMargin created with the object that has
 * no setter.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash {
   public class ScreenOffsetsSettings : IScreenOffsetsSettings{
         public int LeftRightShift { get; set; }
         public int TopBottomShift { get; set; }
         public ScreenMargin ScreenMargin { get; } = new ScreenMargin();
   }
}
