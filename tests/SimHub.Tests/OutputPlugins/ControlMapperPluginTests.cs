using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SharpDX.DirectInput;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant;
using Xunit;

namespace SimHub.Tests.OutputPlugins
{
    /// <summary>
    /// The control mapper as the manager holds it: a game controller plugged in (the DirectInput
    /// stand-in's attached device), its inputs mapped to roles, the roles driving the virtual
    /// controller's outputs.
    /// </summary>
    public class ControlMapperPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ControlMapperTests" + Guid.NewGuid().ToString("N"));
        private readonly DeviceInstance device = new DeviceInstance { InstanceGuid = Guid.NewGuid(), InstanceName = "Test wheel", VendorId = 0x1111, ProductId = 0x2222 };
        private readonly List<string> inputs = new List<string>();
        private readonly PluginManager manager;
        private readonly ControlMapperPlugin plugin;
        private readonly ControlMapperPluginSettings settings;
        private readonly ControllerSourceMapping source;

        public ControlMapperPluginTests()
        {
            // AttachedDevices is static and shared by the tests, so it is changed under a lock.
            lock (DirectInput.AttachedDevices)
                DirectInput.AttachedDevices.Add(device);
            manager = new PluginManager(root);
            // Records every input the plugin raises, so role inputs can be checked.
            manager.InputFilter = (input, type) => { lock (inputs) inputs.Add(input); return false; };
            manager.EnablePlugin(typeof(ControlMapperPlugin));
            plugin = manager.GetPlugin<ControlMapperPlugin>();
            settings = plugin.controlMapperPluginSettings;
            // Output buttons 0 and 1 carry Fire and Boost; Output(0) and Output(1) read them.
            settings.OutputMapping.ControllerMapping.Buttons[0].TargetRole = "Fire";
            settings.OutputMapping.ControllerMapping.Buttons[1].TargetRole = "Boost";
            source = new ControllerSourceMapping { ControllerDescription = new ControllerDescription { ControllerID = device.InstanceGuid, ControllerName = device.InstanceName } };
            settings.ControllerMappings.Add(source);
            settings.OutputMode = OutputMode.VJoy;
            // Sets the mode before the list is updated, so the attached device is picked up as
            // this source.
            settings.UpdateControllerList();
        }

        public void Dispose()
        {
            plugin?.End(manager);
            lock (DirectInput.AttachedDevices)
                DirectInput.AttachedDevices.Remove(device);
            try { Directory.Delete(root, true); } catch { }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls for up to 5 s, then asserts once more so a timeout fails the test.
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        private bool Output(int button) => settings.OutputMapping.ControllerMapping.Buttons[button].IsPressed;

        [Fact]
        public void ButtonMappedToRolePressesItsOutputAndRaisesTheRoleInput()
        {
            source.ControllerMapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Fire" });
            // Waits for the connection first, so the press below falls on a connected controller.
            WaitFor(() => source.ControllerState.IsConnected);
            Assert.False(Output(0));

            device.State.Buttons[0] = true;
            WaitFor(() => Output(0));
            Assert.Equal(ControllerStatus.Configured, settings.VJoyMapping.ControllerStatus);
            lock (inputs)
                Assert.Contains("ControlMapperPlugin.Fire", inputs);

            device.State.Buttons[0] = false;
            WaitFor(() => !Output(0));
        }

        [Fact]
        public void HeldFnKeyRoutesTheButtonToItsFnRoleOnly()
        {
            // Button 5 is the FN1 key. Button 0 means Fire alone and Boost while FN1 is held.
            source.ControllerMapping.Buttons.Add(new ButtonMap { ButtonId = 5, TargetRole = "Fn", FNRole = FNKey.FN1 });
            source.ControllerMapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Fire" });
            source.ControllerMapping.Buttons.Add(new ButtonMap { ButtonId = 0, TargetRole = "Boost", FNCombo = FNKey.FN1 });
            WaitFor(() => source.ControllerState.IsConnected);

            device.State.Buttons[5] = true;
            device.State.Buttons[0] = true;
            // While FN1 is held, button 0 drives Boost (output 1) and never Fire.
            WaitFor(() => Output(1));
            Assert.False(Output(0));

            device.State.Buttons[5] = false;
            WaitFor(() => Output(0));
            Assert.False(Output(1));
        }

        [Fact]
        public void RoleStartedByAnOwnerRunsUntilThatOwnerStopsIt()
        {
            var api = new ControlMapperInterface();
            // An unknown role cannot be started.
            Assert.False(api.StartRole("Unknown role"));

            Assert.True(api.StartRole("Boost"));
            WaitFor(() => Output(1));
            // Only the owner that started a role can stop it; the output stays on after another
            // owner's attempt.
            Assert.False(plugin.StopRole("Boost", "another owner"));
            Thread.Sleep(100);
            Assert.True(Output(1));

            Assert.True(api.StopRole("Boost"));
            WaitFor(() => !Output(1));
        }

        [Fact]
        public void AssistantPickAppliedToTheControllerDrivesItsRoleOutput()
        {
            var model = new MapperAssitantModel(source, settings);
            model.Mappings.First(i => i.Role == "Boost").AddButton(2, FNKey.None, Plugins.OutputPlugins.ControlRemapper.Models.PressType.During, 500);
            Assert.True(model.IsValid());
            // The mapping is applied to the source before the model is disposed.
            model.ApplyMapping();
            model.Dispose();
            WaitFor(() => source.ControllerState.IsConnected);

            device.State.Buttons[2] = true;
            WaitFor(() => Output(1));
            Assert.False(Output(0));
        }
    }
}
