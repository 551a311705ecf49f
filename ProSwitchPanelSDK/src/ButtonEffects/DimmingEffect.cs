/*
 * Fades a button's color in from black over EffectDuration milliseconds, measured from
 * construction time or from a start date passed in. When the time is up, GetColor returns null,
 * and ColorDefinition then removes the effect. The color's brightness passes through unchanged.
 */
using ProSwitchPanelSDK.Models;
using System;

namespace ProSwitchPanelSDK.ButtonEffects
{
    public class DimmingEffect : IButtonEffect
    {
        /// <summary>
        /// Duration of effect
        /// </summary>
        public int EffectDuration { get; } = 300; // milliseconds

        DateTime startDate = DateTime.Now;

        public DimmingEffect() { }
        /// <summary>
        /// For Tests
        /// </summary>
        public DimmingEffect(DateTime startDate) {
            this.startDate = startDate;
        }

        public ColorState GetColor(ColorState currentColorState, int x, int y)
        {
            DateTime now = DateTime.Now;
            
            return GetColor(currentColorState, now);
        }

        /// <summary>
        /// For Tests
        /// </summary>
        /// <param name="date">Returns current color with dim effect for specific date</param>
        internal ColorState GetColor(ColorState currentColorState, DateTime date)
        {
            // If the start date is in the future, the color is returned untouched.
            if (date < startDate)
            {
                return currentColorState;
            }

            // The factor is the elapsed fraction cubed, so the fade starts slowly. At 150 ms,
            // (150/300)^3 = 0.125, so a red of 200 becomes 25. The factor reaches 1 at 300 ms.
            double factor = Math.Pow((date - startDate).TotalMilliseconds / EffectDuration, 3);

            if(factor > 1d)
            {
                // Once the duration is over, null signals that the effect has finished.
                return null;
            }

            return new ColorState{
                Color = System.Drawing.Color.FromArgb(
                    (byte)(currentColorState.Color.R * factor),
                    (byte)(currentColorState.Color.G * factor),
                    (byte)(currentColorState.Color.B * factor)),
                Brightness = currentColorState.Brightness
            };
        }
    }
}
