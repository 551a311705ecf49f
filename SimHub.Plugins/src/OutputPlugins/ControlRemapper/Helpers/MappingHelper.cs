using SharpDX.DirectInput;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    internal class MappingHelper
    {
        //to simulate button press. 
        //the early stage of button press is processed by windows and not given to simhub. If the press is smaller than this duration then graphic will not appear. 
        private const int simulatedPressDuration = 50;

        //adds delay between previous graphic press activation and new graphic press activation
        //if there is no delay between activation of graphical button when this plugin is used with other plugins like leds one
        //then the input system might not recognize any press because arduino reads value very slowly
        private const int longPressDelay = 500;

        /// <summary>
        /// Computes which target roles fire this frame. Normal mappings are grouped by groupFunc;
        /// within a group only mappings whose FNCombo equals the first active FN combo are marked
        /// pressed, so plain mappings (FNCombo None) go quiet while an FN combo is held.
        /// </summary>
        public static IEnumerable<string> ProcessMappings<TKey, TSource>(IEnumerable<TSource> source, System.Func<TSource, TKey> groupFunc, System.Func<TSource, bool> IsPressed, HashSet<FNKey> fnKeys) where TSource : ButtonInputMap
        {
            //fn filters that requires fn keys to be held
            //FN keys work per axis and not per controler, that means if you assign 2 differents FN keys for two axis of the same controler
            //then you would need to press 2 combination at the same time
            foreach (var group in source.Where(i => i.HasRoleAssigned && i.FNRole == FNKey.None).GroupBy(groupFunc).ToList())
            {
                // Picks the FNCombo of the first pressed mapping whose FN key is in fnKeys; when
                // none match this is FNKey.None, so only mappings without an FN combo can count as
                // pressed.
                var activateFn = group.Where(i => i.FNCombo != FNKey.None && IsPressed(i)).Select(i => i.FNCombo).FirstOrDefault(i => fnKeys.Contains(i));

                foreach (var mapping in group)
                {
                    // A mapping with an FN combo but a held plain button stays unpressed unless
                    // its combo is the active one.
                    mapping.IsPressed = mapping.FNCombo == activateFn && IsPressed(mapping);
                }
            }

            // Runs filters over the whole source, including mappings without a role, so their
            // timing state keeps advancing; only assigned ones are yielded.
            foreach (var mapping in source)
            {
                if (mapping.FNRole == FNKey.None)
                {
                    ProcessFilters(mapping);

                    if (mapping.IsTriggered && mapping.HasRoleAssigned)
                    {
                        yield return mapping.TargetRole;
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the mappings that act as FN keys themselves; the FN keys yielded here are what
        /// ProcessMappings takes as fnKeys, so this must run first each frame.
        /// </summary>
        public static IEnumerable<FNKey> ProcessFNMappings<TKey, TSource>(IEnumerable<TSource> source, System.Func<TSource, TKey> groupFunc, System.Func<TSource, bool> IsPressed) where TSource : ButtonInputMap
        {
            foreach (var mapping in source)
            {
                if (mapping.FNRole != FNKey.None)
                {
                    mapping.IsPressed = IsPressed(mapping);
                    ProcessFilters(mapping);

                    if (mapping.IsTriggered && mapping.HasRoleAssigned)
                    {
                        yield return mapping.FNRole;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the raw press state and its timers into IsTriggered for one mapping. Time-based
        /// cases fire for a window of simulatedPressDuration (50) so the output is seen as a press.
        /// </summary>
        private static void ProcessFilters<TSource>(TSource mapping) where TSource : ButtonInputMap
        {
            mapping.IsTriggered = false;

            switch (mapping.PressType)
            {
                case Models.PressType.During:
                    mapping.IsTriggered = mapping.IsPressed;
                    break;

                case Models.PressType.ShortPress:
                    // Fires within 50 ms of a release whose press lasted at most 500, e.g. a 300
                    // ms tap triggers for 50 ms after letting go.
                    if (mapping.ReleasedSince <= simulatedPressDuration && mapping.LastPressDuration <= longPressDelay)
                    {
                        mapping.IsTriggered = true;
                    }
                    break;

                case Models.PressType.LongPress:
                    // Fires once the press reaches 500 and stops after 550, giving a 50 ms pulse
                    // even while the button stays held.
                    if (mapping.IsPressed && mapping.CurrentPressDuration >= longPressDelay && mapping.CurrentPressDuration <= longPressDelay + simulatedPressDuration)
                    {
                        mapping.IsTriggered = true;
                    }
                    break;

                case Models.PressType.HoldToPress:
                    if (mapping.IsPressed && mapping.CurrentPressDuration >= mapping.HoldDuration)
                        mapping.IsTriggered = true;
                    break;

                case Models.PressType.LatchingToMomentary:
                    // Emits a 50 ms pulse on every state change, so each flip of a latching switch
                    // reads as one tap.
                    if (mapping.ChangedSince <= simulatedPressDuration)
                    {
                        mapping.IsTriggered = true;
                    }
                    break;

                case Models.PressType.MomentaryToLatching:
                case Models.PressType.MomentaryToLatchingGroup1:
                case Models.PressType.MomentaryToLatchingGroup2:
                case Models.PressType.MomentaryToLatchingGroup3:
                case Models.PressType.MomentaryToLatchingGroup4:
                    mapping.IsTriggered = mapping.LastLatchingState;
                    break;

                case Models.PressType.HoldToLatching:
                    // Toggles once per hold: LongLatchingToggleDone blocks further toggles until
                    // the press ends or drops below HoldDuration.
                    if (mapping.IsPressed && mapping.CurrentPressDuration >= mapping.HoldDuration)
                    {
                        if (!mapping.LongLatchingToggleDone)
                        {
                            mapping.LongLatchingToggleDone = true;
                            mapping.LongLatchingToggleState = !mapping.LongLatchingToggleState;
                        }
                    }
                    else
                    {
                        mapping.LongLatchingToggleDone = false;
                    }
                    mapping.IsTriggered = mapping.LongLatchingToggleState;
                    break;

                case Models.PressType.Pressed:
                    if (mapping.PressedSince <= simulatedPressDuration)
                    {
                        mapping.IsTriggered = true;
                    }
                    break;

                case Models.PressType.Released:
                    if (mapping.ReleasedSince <= simulatedPressDuration)
                    {
                        mapping.IsTriggered = true;
                    }
                    break;

                case Models.PressType.Inverted:
                    //mapping isTriggered if button is not pressed. Acting like an !XOR gate 
                    mapping.IsTriggered = !mapping.IsPressed;
                    break;
            }
        }
    }
}
