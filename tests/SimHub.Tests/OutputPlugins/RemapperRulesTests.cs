using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using Xunit;

namespace SimHub.Tests.OutputPlugins
{
    /// <summary>
    /// The rules the remapper's worker applies each pass to a controller's mapping (FN layers, press
    /// types, latching groups), through the mapping classes and MappingHelper.
    /// </summary>
    public class RemapperRulesTests
    {
        private readonly ControllerMapping mapping = new ControllerMapping();
        private readonly ControllerState state = new ControllerState();

        private List<string> Pass()
        {
            // The held FN keys are found first, since the mappings are then resolved against them.
            var fn = new HashSet<FNKey>(MappingHelper.ProcessFNMappings(mapping.Buttons, i => i.ButtonId, state.IsButtonPressed));
            return MappingHelper.ProcessMappings(mapping.Buttons, i => i.ButtonId, state.IsButtonPressed, fn).ToList();
        }

        [Fact]
        public void FnLayerTakesTheButtonOverOnlyWhileItsFnKeyIsHeld()
        {
            mapping.Buttons.Add(new ButtonMap { ButtonId = 5, TargetRole = "Fn", FNRole = FNKey.FN1 });
            mapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Fire" });
            mapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Boost", FNCombo = FNKey.FN1 });

            state.ButtonsState[0] = true;
            Assert.Equal(new[] { "Fire" }, Pass());

            state.ButtonsState[5] = true;
            // With FN1 held, Boost replaces Fire, and the Fn key itself yields no role.
            Assert.Equal(new[] { "Boost" }, Pass());
        }

        [Fact]
        public void ShortPressFiresOnReleaseOfATapButNotOfALongHold()
        {
            mapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Tap", PressType = PressType.ShortPress });
            state.ButtonsState[0] = true;
            // A short press yields nothing while the button is held; it fires on release.
            Assert.Empty(Pass());
            state.ButtonsState[0] = false;
            Assert.Equal(new[] { "Tap" }, Pass());

            state.ButtonsState[0] = true;
            Pass();
            // Held for 600 ms, the press counts as long, so its release fires nothing.
            Thread.Sleep(600);
            state.ButtonsState[0] = false;
            Assert.Empty(Pass());
        }

        [Fact]
        public void LatchingGroupKeepsOneButtonLatched()
        {
            mapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Map 1", PressType = PressType.MomentaryToLatchingGroup1 });
            mapping.Buttons.Add(new ButtonMap { ButtonId = 1, TargetRole = "Map 2", PressType = PressType.MomentaryToLatchingGroup1 });

            state.ButtonsState[0] = true;
            Assert.Equal(new[] { "Map 1" }, Pass());
            state.ButtonsState[0] = false;
            // The role stays latched after the button is released.
            Assert.Equal(new[] { "Map 1" }, Pass());

            state.ButtonsState[1] = true;
            // Pressing the other button of the group moves the latch, so only Map 2 remains.
            Assert.Equal(new[] { "Map 2" }, Pass());
        }
    }
}
