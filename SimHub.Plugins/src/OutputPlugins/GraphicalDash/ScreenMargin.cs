/*
 * Holds four integer screen margins and raises PropertyChanged, named after the side that changed,
 * so that bound views can refresh. Each setter stores the new value before it notifies.
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public class ScreenMargin : INotifyPropertyChanged
{
    private int _left;
    private int _top;
    private int _right;
    private int _bottom;
    
    public int Left
    {
        get => _left;
        set
        {
            // Assigning the current value returns early, so no event fires and a binding that
            // writes the value back does not loop.
            if(_left==value) return;
            _left = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Left)));
        }
    }
    
    public int Top
    {
        get => _top;
        set
        {
            if(_top==value) return;
            _top = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Top)));
        }
    }
    
    public int Right
    {
        get => _right;
        set
        {
            if(_right==value) return;
            _right = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Right)));
        }
    }
    
    public int Bottom
    {
        get => _bottom;
        set
        {
            if(_bottom==value) return;
            _bottom = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Bottom)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        // The handler is copied to a local first, so a handler removed between the null check and
        // the call cannot cause a null reference.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, eventArgs);
        }
    }
}
