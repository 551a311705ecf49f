/*
 * LedDeviceState bundles the colour arrays and brightness levels for one frame of an LED device,
 * and extra data can be attached afterwards. LedDeviceStateComparer keeps the last state handed to
 * SetLastState and reports whether a new state differs from it. It can check the state as a whole,
 * only the LED-side groups, or only the matrix. The comparer also remembers the luminosity setting
 * of TaltaZa.ColorBrightness, so switching that setting counts as a change for HasChanged.
 */
using System;
using System.Drawing;
using System.Linq;

namespace LanleLio.Mapper
{
    public class LedDeviceState
    {
        private LedDeviceState()
        {

        }
        /// <summary>
        /// Null arrays become empty arrays, so Length and MaxLength work on every group without
        /// null checks; the brightness values default to 1.
        /// </summary>
        public LedDeviceState(Color[] ledsState, Color[] buttonsState, Color[] encodersState, Color[] matrixState, Color[] rawState, double rpmBrightness = 1, double buttonsBrightness = 1, double encodersBrightness = 1, double matrixBrightness = 1)
        {
            LedsState = ledsState ?? new Color[0];
            ButtonsState = buttonsState ?? new Color[0];
            EncodersState = encodersState ?? new Color[0];
            RawState =  rawState ?? new Color[0];
            MatrixState = matrixState ?? new Color[0];
            RpmBrightness = rpmBrightness;
            ButtonsBrightness = buttonsBrightness;
            EncodersBrightness = encodersBrightness;
            MatrixBrightness = matrixBrightness;
            
        }
        /// <summary>
        /// Returns the same instance, so the call can be chained straight after construction.
        /// </summary>
        public LedDeviceState SetExtraData(Object extraData)
        {
            this.ExtraData = extraData;
            return this;
        }
        public Object ExtraData { get; set; }
        public Color[] LedsState { get; }
        public Color[] ButtonsState { get; }
        public Color[] EncodersState { get; }
        public Color[] MatrixState { get; }
        public Color[] RawState { get; }
        public double RpmBrightness { get; }
        public double ButtonsBrightness { get; }
        public double EncodersBrightness { get; }
        public double MatrixBrightness { get; }

        internal static LedDeviceState CreateEmpty()
        {
            return new LedDeviceState(new Color[] { }, new Color[] { }, new Color[] { }, new Color[] { }, new Color[] { }, 1, 1, 1, 1);
        }

        /// <summary>
        /// Longest of the five arrays: 12 LED colours and 4 button colours with the rest empty give
        /// 12, and all empty give 0.
        /// </summary>
        public int MaxLength => new int[] { LedsState.Length, ButtonsState.Length, EncodersState.Length, RawState.Length, MatrixState.Length }.Max();

    }

    public class LedDeviceStateComparer
    {
        public LedDeviceState LastState { get; private set; }
        private bool lastColorCoding;
        public void SetLastState(LedDeviceState state)
        {
            // The snapshot reuses the caller's array references rather than copying the colours,
            // and ExtraData is not carried over.
            this.LastState = new LedDeviceState(state.LedsState, state.ButtonsState, state.EncodersState, state.MatrixState, state.RawState, state.RpmBrightness, state.ButtonsBrightness, state.EncodersBrightness, state.MatrixBrightness);
#pragma warning disable CS0618 // Type or member is obsolete
            lastColorCoding = TaltaZa.ColorBrightness.UseLuminosityAlgorithm;
#pragma warning restore CS0618 // Type or member is obsolete
        }
        /// <summary>
        /// Before SetLastState has run, LastState is null, and each brightness comparison against a
        /// null double? is false, so this returns true. Otherwise it returns true on the first
        /// differing array or brightness. When everything matches, it reports whether the
        /// luminosity setting has changed since the snapshot.
        /// </summary>
        public bool HasChanged(LedDeviceState state)
        {
            if (Compare(state.LedsState, LastState?.LedsState))
            {
                if (Compare(state.ButtonsState, LastState?.ButtonsState))
                {
                    if (Compare(state.EncodersState, LastState?.EncodersState))
                    {
                        if(Compare(state.MatrixState, LastState?.MatrixState))
                        {
                            if (Compare(state.RawState, LastState?.RawState))
                            {
                                if (state.RpmBrightness == LastState?.RpmBrightness)
                                {
                                    if (state.ButtonsBrightness == LastState?.ButtonsBrightness)
                                    {
                                        if (state.EncodersBrightness == LastState?.EncodersBrightness)
                                        {
                                            if(state.MatrixBrightness == LastState?.MatrixBrightness)
                                            {
#pragma warning disable CS0618 // Type or member is obsolete
                                                return lastColorCoding != TaltaZa.ColorBrightness.UseLuminosityAlgorithm;
#pragma warning restore CS0618 // Type or member is obsolete
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the LED, button, encoder and raw groups with their brightnesses, and leaves out
        /// the matrix data, the matrix brightness and the luminosity setting; it also returns true
        /// while LastState is null.
        /// </summary>
        public bool HasLedsChanged(LedDeviceState state)
        {
            if (Compare(state.LedsState, LastState?.LedsState))
            {
                if (Compare(state.ButtonsState, LastState?.ButtonsState))
                {
                    if (Compare(state.EncodersState, LastState?.EncodersState))
                    {
                        if (Compare(state.RawState, LastState?.RawState))
                        {
                            if (state.RpmBrightness == LastState?.RpmBrightness)
                            {
                                if (state.ButtonsBrightness == LastState?.ButtonsBrightness)
                                {
                                    if (state.EncodersBrightness == LastState?.EncodersBrightness)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when the matrix colours or the matrix brightness differ, or when no snapshot exists
        /// yet.
        /// </summary>
        public bool HasMatrixChanged(LedDeviceState state)
        {
            return !(Compare(state.MatrixState, LastState?.MatrixState)
                    && state.MatrixBrightness == LastState?.MatrixBrightness);
        }

        bool Compare(Color[] state, Color[] state2)
        {
            // A null array counts as empty, so null and an empty array compare equal; otherwise
            // the lengths and each Color must match in order.
            return (state2 ?? new Color[0]).SequenceEqual(state ?? new Color[0]);
        }
    }
}
