/*
 * Keeps one Stream Deck key in sync with a button instance's active settings. Update computes
 * label text for the states, picks the active state, and pushes the current frame image and text
 * to the source only when they change. ButtonSettings is read again on every access, and a new
 * settings object drops the remembered active state, so ActiveStateIndex, Update and the key
 * handlers work against the current settings. Key presses start state actions and may advance the
 * state; key releases stop all of them.
 */
using System;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.GenericMHArgbDash.Widgets.Base;
using SimHub.Plugins.StreamDeckButtons.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.StreamDeckButtons
{
    public partial class StreamDeckButtonHost
    {
        /// <summary>
        /// Receives the image and text pushes; it is fixed at construction.
        /// </summary>
        public readonly IStreamDeckButtonHostInterface source;

        public StreamDeckButtonHost(StreamDeckButtonInstance buttonInstance, IStreamDeckButtonHostInterface source, string hostUniqueId, bool isEdit)

        {
            ButtonInstance = buttonInstance;
            this.source = source;
            HostUniqueId = hostUniqueId;
            IsEdit = isEdit;
        }

        public StreamDeckButtonInstance ButtonInstance { get; internal set; }
        private string lastText;
        private byte[] lastBackground;
        private StreamDeckButtonState lastActiveState;
        /// <summary>
        /// Last settings object seen by ButtonSettings, compared by reference to detect that the
        /// settings were swapped.
        /// </summary>
        private StreamDeckButtonSetting lastSettings;

        public StreamDeckButtonSetting ButtonSettings
        {
            get
            {
                var settings = ButtonInstance.GetActiveSettings();
                // A different settings object makes the old active state meaningless, so it is
                // cleared here; every member that reads ButtonSettings runs this check.
                if (lastSettings != settings)
                {
                    lastSettings = settings;
                    lastActiveState = null;
                }

                return settings;
            }
        }

        public string HostUniqueId { get; }

        public int ActiveStateIndex
        {
            get => ButtonSettings.States.IndexOf(lastActiveState);
            set
            {
                // Indexes at or above Count are ignored, and the state stays as it was.
                if (ButtonSettings.States.Count > value)
                {
                    lastActiveState = ButtonSettings.States.ItemAtIndexOrDefault(value);
                }
            }
        }

        public bool IsEdit { get; }

        internal void Update(NCalcEngineBase nCalcEngineBase)
        {
            // In edit mode a template shows every state, so the text of each state is computed and
            // nothing is sent to the source.
            if (IsEdit && ButtonInstance.InstanceMode == StreamDeckButtonInstanceMode.Template)
            {
                foreach (var state in ButtonSettings.States)
                {
                    UpdateText(state);
                }
            }
            else
            {
                // The default state's text is always refreshed because other states in
                // LabelMode.DefaultState reuse it.
                UpdateText(ButtonSettings.DefaultState);
                var activeState = GetActiveState();
                if (activeState != ButtonSettings.DefaultState)
                {
                    UpdateText(activeState);
                }

                var img = activeState.ButtonRenderer.GetAnimation().GetCurrentFrame().Data;
                // This is a reference comparison, so the image is sent only when the renderer
                // hands back a different array.
                if (lastBackground != img)
                {
                    source.SetImage(img);
                    lastBackground = img;
                }

                ButtonInstance.ActiveState = activeState;
                // SetText skips repeats, so this reaches the source once until some other text is
                // set.
                SetText(" ");
            }
        }

        private void UpdateText(StreamDeckButtonState state2)
        {
            // The first state in the list acts as the default for label fallback, and First throws
            // if States is empty.
            state2.ButtonRenderer.CurrentText = GetText(ButtonSettings.States.First(), state2);
        }


        private string GetText(StreamDeckButtonState defaultState, StreamDeckButtonState currentState)
        {
            if (currentState.LabelMode == LabelMode.Static)
            {
                return currentState.StaticLabel?.Replace(Environment.NewLine, "\n") ?? "";
            }

            // The default state cannot fall back to itself, so it uses its own static label, which
            // also ends the recursion below.
            if (defaultState == currentState && defaultState.LabelMode == LabelMode.DefaultState)
            {
                return currentState.StaticLabel?.Replace(Environment.NewLine, "\n") ?? "";
            }

            if (currentState.LabelMode == LabelMode.DefaultState)
            {
                // Example: with the default state Static and labelled "PIT", a state in
                // DefaultState mode gets "PIT".
                return GetText(defaultState, defaultState);
            }

            // Any other mode evaluates the state's text expression, with "" as the fallback.
            return ButtonSettings.NCalcEngineBase.ParseValueOrDefault(currentState.TextExpression, "")
                .Replace(Environment.NewLine, "\n");
        }

        private void SetText(string text)
        {
            if (lastText != text)
            {
                source.SetText(text);
                lastText = text;
            }
        }

        internal void OnKeyUp(JToken uid)
        {
            // The key uid is not used, and every state is stopped.
            UnPressAll();
        }

        internal void OnKeyDown(JToken uid)
        {
            var activeState = GetActiveState();

            // A conditional state without ActionMode.Override runs the default state's action
            // instead of its own.
            if (!activeState.IsConditional ||
                activeState.ActionMode == ActionMode.Override)
            {
                activeState.Start();
            }
            else
            {
                ButtonSettings.DefaultState.Start();
            }

            if (ButtonSettings.StateToggleMode == StateToggleMode.Press)
            {
                // In Press toggle mode each key-down moves on to whatever NextCycleOrFirst returns
                // after the state just used.
                lastActiveState = ButtonSettings.States.NextCycleOrFirst(activeState);
            }
        }

        internal void UnPressAll()
        {
            foreach (var state in ButtonSettings.States)
            {
                state.Stop();
            }
        }
    }
}
