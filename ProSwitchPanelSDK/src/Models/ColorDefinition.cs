/*
 * Holds a button's base color and brightness and a list of active effects. GetColorState starts
 * from the base values and passes the result through each effect in list order, so each effect
 * sees the previous one's output. An effect that returns null is removed and leaves the color
 * unchanged. Both methods lock the Effects list.
 */
using ProSwitchPanelSDK.ButtonEffects;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ProSwitchPanelSDK.Models
{
    public class ColorDefinition
    {
        public Color Color { get; set; }

        public uint Brightness { get; set; }

        private ColorState ToColorState()
        {
            return new ColorState(Color, Brightness);
        }

        public ColorState GetColorState(int x, int y)
        {
            lock (Effects)
            {
                ColorState colorState = ToColorState();

                if (Effects.Any())
                {
                    // The loop runs over a snapshot, so finished effects can be removed from the
                    // live list during the loop.
                    foreach (IButtonEffect buttonEffect in Effects.ToList())
                    {
                        ColorState newColorState = buttonEffect.GetColor(colorState, x, y);

                        if (newColorState == null)
                        {
                            Effects.Remove(buttonEffect);
                        }
                        else
                        {
                            colorState = newColorState;
                        }
                    }
                }

                return colorState;
            }
        }

        public void AddEffect(IButtonEffect effect)
        {
            lock (Effects)
            {
                // Any effect of the same runtime type is replaced, which restarts that effect
                // instead of stacking a duplicate.
                Effects.RemoveAll(i => i.GetType() == effect.GetType());
                Effects.Add(effect);
            }
        }

        public List<IButtonEffect> Effects { get; } = new List<IButtonEffect>();

    }
}
