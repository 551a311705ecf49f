/*
 * Turns triggered key mappings into emulated keyboard presses and tracks which keys it is holding
 * down. UpdateInputs gathers the key lists of the active mappings and hands them to
 * UpdateSimulation on a background task, skipping the update while an earlier one is still
 * running. UpdateSimulation either switches to a single modifier combination or adjusts the held
 * set key by key, and Dispose releases everything.
 */
using InputManagerCS;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    public class KeyboardOutput : System.IDisposable
    {
        private KeyboardEmulationMap pressed = new();
        /// <summary>
        /// Keys this instance currently holds down, in press order; changed only inside
        /// UpdateSimulation.
        /// </summary>
        private List<Keys> currentKeys = new();
        private Task updateTask;

        public void Dispose()
        {
            // Waits for any running update first, so the final update cannot interleave with it;
            // an empty list releases every held key.
            updateTask?.Wait();
            UpdateSimulation(new());
        }

        public void UpdateInputs(TargetControllerMapping mapping)
        {

            // At most one update runs at a time; inputs arriving while a task is busy are dropped,
            // not queued.
            if (updateTask == null || updateTask.IsCompleted || updateTask.IsFaulted)
            {

                List<List<Keys>> simulations = new();
                foreach (KeyboardEmulationMap controller in mapping.Keys)
                {
                    List<Keys> keys = controller.SimulatedKey.GetKeyCodes().ToList();
                    if (controller.HasRoleAssigned && keys.Any() && controller.IsTriggered)
                    {
                        simulations.Add(keys);
                    }
                }

                // No task is started when nothing is held and nothing is requested, since there
                // would be nothing to release or press.
                if (currentKeys.Any() || simulations.Any())
                {
                    updateTask = Task.Run(() =>
                    {

                        UpdateSimulation(simulations);

                    });
                }

            }
        }

        private void UpdateSimulation(List<List<Keys>> simulations)
        {

            Dictionary<bool, List<List<Keys>>> grouped = simulations.GroupBy(i => HasModifier(i)).ToDictionary(i => i.Key, i => i.ToList());

            var toPress = new List<Keys>();
            bool isModifierPress = false;
            if (grouped.ContainsKey(true))
            {
                // Any combination containing a modifier wins, and only the first is used: for
                // [[LControlKey, C], [A]] the result is [LControlKey, C] and A is not pressed;
                // without modifiers, [[A], [B], [A]] merges to [A, B].
                toPress = grouped[true].First();
                isModifierPress = true;
            }
            else if (grouped.ContainsKey(false))
            {
                toPress = grouped[false].SelectMany(i => i).Distinct().ToList();
            }

            if (isModifierPress)
            {

                if (!currentKeys.SequenceEqual(toPress))
                {

                    foreach (Keys key in currentKeys.Reverse<Keys>())
                    {
                        Keyboard.KeyUp(key);
                        Thread.Sleep(10);
                    }
                    currentKeys.Clear();

                    foreach (Keys key in toPress)
                    {
                        Keyboard.KeyDown(key);
                        Thread.Sleep(10);
                    }
                    currentKeys = toPress;
                }
            }
            else
            {

                foreach (Keys key in currentKeys.ToList<Keys>())
                {

                    if (!toPress.Contains(key))
                    {
                        Keyboard.KeyUp(key);
                        currentKeys.Remove(key);
                    }
                }
                foreach (Keys key in toPress)
                {
                    if (!currentKeys.Contains(key))
                    {
                        Keyboard.KeyDown(key);
                        currentKeys.Add(key);
                    }
                }
            }
        }

        public bool HasModifier(List<Keys> keys)
        {
            if (keys.Contains(Keys.LWin))
            {
                return true;
            }
            if (keys.Contains(Keys.LControlKey))
            {
                return true;
            }
            if (keys.Contains(Keys.LMenu))
            {
                return true;
            }
            if (keys.Contains(Keys.LShiftKey))
            {
                return true;
            }

            return false;
        }
    }
}
