/*
 * Holds the game family and game name of the active profile, and raises PropertyChanged only when
 * a setter stores a value different from the current one, so bound views refresh on real changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins;

public class ActiveProfileGame : INotifyPropertyChanged
{
    private GameReaderCommon.GameFamily family;
    private string currentGame;

    public GameReaderCommon.GameFamily Family
    {
        get => family;
        set
        {
            if (family == value) return;
            family = value;
            OnPropertyChanged();
        }
    }

    public string CurrentGame
    {
        get => currentGame;
        set
        {
            // The ordinal comparison is case-sensitive, and two nulls count as equal, so setting
            // null over null raises no event.
            if (string.Equals(currentGame, value, StringComparison.Ordinal)) return;
            currentGame = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
