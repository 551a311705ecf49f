using ProSwitchPanelSDK.Models;

namespace ProSwitchPanelSDK.ButtonEffects
{
    /// <summary>
    /// An effect laid over one button's colour; ColorDefinition drops it once GetColor returns null.
    /// </summary>
    public interface IButtonEffect
    {
        ColorState GetColor(ColorState currentColorState, int x, int y);
    }
}
