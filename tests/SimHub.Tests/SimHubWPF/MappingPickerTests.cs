using SimHub.Plugins;
using SimHubWPF.Controls;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.SimHubWPF
{
    public class MappingPickerTests
    {
        [Fact]
        public void InputMappingEditedThroughThePickerStaysAnInputMappingWithItsTrigger()
        {
            // As MappingPicker.FillModel gives the picker its mapping (declared as a Mapping).
            Mapping mapping = new InputMapping { Trigger = "JoystickPlugin.Button1", Target = "DashPlugin.NextScreen" };
            // JsonClone keeps the runtime type InputMapping, even though the value is declared as
            // a Mapping.
            var model = new MappingPickerModel { Edited = mapping.JsonClone() };

            Assert.True(model.IsInputMapping);
            model.Edited.Trigger = "JoystickPlugin.Button2";
            var edited = (InputMapping)model.Edited;
            Assert.Equal("JoystickPlugin.Button2", edited.Trigger);
            Assert.Equal("DashPlugin.NextScreen", edited.Target);
        }
    }
}
