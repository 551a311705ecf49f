/*
 * Contract for loading and saving game settings, with a WPF Control for editing them.
 */
using System.Windows.Controls;

namespace GameReaderCommon
{
    public interface IGameSettings
    {
        void LoadGameSettings();

        void SaveGameSettings();

        Control SettingsEditControl { get; }
    }
}
