using System;
using System.Collections.Generic;
using System.IO;
using SimHub.Plugins;
using Xunit;

namespace SimHub.Tests.SimHubPlugins
{
    /// <summary>
    /// A trigger added the way the dynamic controls editor adds it (default press type of the action,
    /// AddTrigger), run by the manager when its input is pressed; and removed by input name the way
    /// the control picker removes it.
    /// </summary>
    public class DynamicButtonActionEditorTests : IDisposable
    {
        private readonly List<string> calls = new List<string>();
        private readonly DynamicButtonAction holdAction;
        private readonly DynamicButtonAction pressAction;
        private readonly PluginManager manager = new PluginManager(Path.Combine(Path.GetTempPath(), "DynamicActionTests" + Guid.NewGuid().ToString("N")));

        public DynamicButtonActionEditorTests()
        {
            // An action with start and end callbacks defaults to a held press type: start on
            // press, end on release.
            holdAction = new DynamicButtonAction("Mute", (p, n) => calls.Add("start"), (p, n) => calls.Add("end"), (p, n) => calls.Add("toggle"));
            // With only a toggle callback, the default press type runs the action on a complete
            // press.
            pressAction = new DynamicButtonAction("Next", null, null, (p, n) => calls.Add("next"));
            // The events object is shared by all tests, so Dispose unsubscribes to keep polls from
            // reaching later instances.
            PluginManagerEvents.Instance.DynamicActionsButtonsPoll += Poll;
        }

        private void Poll(object sender, DynamicButtonActionPollEventArgs e) => e.AddButtons(new[] { holdAction, pressAction });

        public void Dispose() => PluginManagerEvents.Instance.DynamicActionsButtonsPoll -= Poll;

        [Fact]
        public void TriggerAddedWithTheDefaultPressTypeRunsTheActionWhileHeld()
        {
            // GetName gives the full input name that the manager later fires.
            holdAction.AddTrigger(manager.GetName("Button1", typeof(DynamicButtonActionEditorTests)), holdAction.GetDefaultPressType());

            manager.TriggerInputPress("Button1", typeof(DynamicButtonActionEditorTests));
            Assert.Equal(new[] { "start" }, calls);
            manager.TriggerInputRelease("Button1", typeof(DynamicButtonActionEditorTests));
            Assert.Equal(new[] { "start", "end" }, calls);
        }

        [Fact]
        public void PressOnlyActionRunsOnceOnACompletePressAndStopsOnceRemoved()
        {
            var input = manager.GetName("Button2", typeof(DynamicButtonActionEditorTests));
            pressAction.AddTrigger(input, pressAction.GetDefaultPressType());

            manager.TriggerInputPress("Button2", typeof(DynamicButtonActionEditorTests));
            // Nothing runs on the press alone; the action runs on release.
            Assert.Empty(calls);
            manager.TriggerInputRelease("Button2", typeof(DynamicButtonActionEditorTests));
            Assert.Equal(new[] { "next" }, calls);

            // Removed by input name; further presses then run nothing.
            pressAction.RemoveTrigger(input);
            manager.TriggerInputPress("Button2", typeof(DynamicButtonActionEditorTests));
            manager.TriggerInputRelease("Button2", typeof(DynamicButtonActionEditorTests));
            Assert.Equal(new[] { "next" }, calls);
        }
    }
}
