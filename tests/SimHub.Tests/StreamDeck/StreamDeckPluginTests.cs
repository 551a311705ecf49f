using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.StreamDeckButtons;
using SimHub.Plugins.StreamDeckButtons.Models;
using Xunit;

namespace SimHub.Tests.StreamDeck
{
    public class StreamDeckPluginTests : IDisposable
    {
        /// <summary>
        /// Records each image sent to the key, so a test can count redraws.
        /// </summary>
        private class KeyFace : IStreamDeckButtonHostInterface
        {
            public readonly List<byte[]> Images = new List<byte[]>();
            public void SetImage(byte[] data) => Images.Add(data);
            public void SetText(string text) { }
            public void ClearImage() { }
        }

        private readonly string root = Path.Combine(Path.GetTempPath(), "StreamDeckPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly IStreamDeckPlugin plugin;
        private readonly List<string> runs = new List<string>();

        public StreamDeckPluginTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(StreamDeckPlugin));
            plugin = manager.GetPlugin<IStreamDeckPlugin>();
            // Registered under this type, so the full names are "StreamDeckPluginTests.Pit" and
            // "StreamDeckPluginTests.Wipers", as the keys name them.
            manager.AddAction("Pit", GetType(), (m, name) => runs.Add(name));
            manager.AddAction("Wipers", GetType(), (m, name) => runs.Add(name));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        // A key's settings as the Stream Deck sends them (the "payload" of its "setsettings" message).
        private StreamDeckButtonHost Key(string settings, IStreamDeckButtonHostInterface face = null)
        {
            var instance = JToken.Parse(settings).ToObject<StreamDeckButtonInstance>();
            return plugin.RegisterButton(face ?? new KeyFace(), instance, "key1", false);
        }

        [Fact]
        public void KeyPressTriggersItsAction()
        {
            var key = Key("{StreamDeckButtonSetting:{States:[{StreamDeckAction:{ActionMode:'SimHubAction',SimHubActionName:'StreamDeckPluginTests.Pit'}}]}}");

            key.OnKeyDown("key1");
            key.OnKeyUp("key1");

            // One entry: a down and up together run the action once.
            Assert.Equal(new[] { "StreamDeckPluginTests.Pit" }, runs);
        }

        [Fact]
        public void PressRunsTheShownStateThenMovesToTheNext()
        {
            // The second state overrides the default action, the third borrows it.
            var key = Key("{StreamDeckButtonSetting:{StateToggleMode:'Press',States:[" +
                "{StreamDeckAction:{ActionMode:'SimHubAction',SimHubActionName:'StreamDeckPluginTests.Pit'}}," +
                "{ActionMode:'Override',StreamDeckAction:{ActionMode:'SimHubAction',SimHubActionName:'StreamDeckPluginTests.Wipers'}}," +
                "{StreamDeckAction:{ActionMode:'SimHubAction',SimHubActionName:'StreamDeckPluginTests.Wipers'}}]}}");

            // Four presses over three states. State 0 runs Pit. State 1 runs its own Wipers. State
            // 2 is not Override, so it runs the default Pit. The fourth press wraps to state 0
            // (Pit) and leaves index 1 shown.
            for (int i = 0; i < 4; i++)
            {
                key.OnKeyDown("key1");
                key.OnKeyUp("key1");
            }

            Assert.Equal(new[] { "StreamDeckPluginTests.Pit", "StreamDeckPluginTests.Wipers", "StreamDeckPluginTests.Pit", "StreamDeckPluginTests.Pit" }, runs);
            Assert.Equal(1, key.ActiveStateIndex);
        }

        [Fact]
        public void ComputedActionIsWorkedOutAtEachPress()
        {
            manager.AddProperty("Target", GetType(), "StreamDeckPluginTests.Pit");
            var key = Key("{StreamDeckButtonSetting:{States:[{StreamDeckAction:{ActionMode:'SimHubActionComputed',SimHubActionFormula:{Expression:'[StreamDeckPluginTests.Target]'}}}]}}");

            key.OnKeyDown("key1");
            manager.SetPropertyValue("Target", GetType(), "StreamDeckPluginTests.Wipers");
            // No key-up between the presses. The formula is read again at the second press and
            // names Wipers.
            key.OnKeyDown("key1");

            Assert.Equal(new[] { "StreamDeckPluginTests.Pit", "StreamDeckPluginTests.Wipers" }, runs);
        }

        [Fact]
        public void UnregisteringAHeldKeyReleasesItsInputOnce()
        {
            int ends = 0;
            manager.AddAction("Boost", GetType(), false, (m, n) => { }, (m, n) => ends++);
            // During: the input is held from key-down to its release, which is when the second
            // callback counts.
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "StreamDeckPlugin.Boost", Target = "StreamDeckPluginTests.Boost", PressType = PressType.During });
            var instance = JToken.Parse("{StreamDeckButtonSetting:{States:[{StreamDeckAction:{ActionMode:'SimHubInput',SimHubInputName:'Boost'}}]}}").ToObject<StreamDeckButtonInstance>();
            var key = plugin.RegisterButton(new KeyFace(), instance, "key1", false);

            key.OnKeyDown("key1");
            // Unregistering the held key releases it here. The later key-up must not release it a
            // second time, so ends stays 1.
            plugin.UnRegisterButton(instance, "key1", false);
            key.OnKeyUp("key1");

            Assert.Equal(1, ends);
        }

        [Fact]
        public void KeyFaceIsSentOnlyWhenItsLabelChanges()
        {
            var face = new KeyFace();
            var key = Key("{StreamDeckButtonSetting:{States:[{LabelMode:'Static',StaticLabel:'PIT'}]}}", face);
            var data = new global::GameReaderCommon.GameData();

            (plugin).DataUpdate(manager, ref data);
            (plugin).DataUpdate(manager, ref data);
            key.ButtonSettings.DefaultState.StaticLabel = "BOX";
            (plugin).DataUpdate(manager, ref data);

            Assert.Equal(2, face.Images.Count);
            // 0x89 is the first byte of the PNG signature.
            Assert.Equal(0x89, face.Images[0][0]);
        }

        [Fact]
        public void ComputedStateSurvivesSaveAndLoadAndIsChosenByItsCondition()
        {
            manager.AddProperty("Wet", GetType(), 0);
            var setting = new StreamDeckButtonSetting { StateToggleMode = StateToggleMode.Computed };
            setting.AddNewState();
            ((StreamDeckButtonConditionalState)setting.SelectedState).IsEnabledExpression = "[StreamDeckPluginTests.Wet]";
            setting.SelectedState.StaticLabel = "WET";
            // Goes through JSON, so the conditional state has to survive serialisation.
            var key = Key(JsonConvert.SerializeObject(new StreamDeckButtonInstance { StreamDeckButtonSetting = setting }));
            var data = new global::GameReaderCommon.GameData();

            (plugin).DataUpdate(manager, ref data);
            // With Wet at 0, no condition holds and the default state is shown.
            Assert.Same(key.ButtonSettings.DefaultState, key.ButtonInstance.ActiveState);
            manager.SetPropertyValue("Wet", GetType(), 1);
            (plugin).DataUpdate(manager, ref data);
            Assert.Equal("WET", key.ButtonInstance.ActiveState.StaticLabel);
        }
    }
}
