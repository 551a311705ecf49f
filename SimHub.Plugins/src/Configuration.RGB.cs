// Written for the RGB drivers: how their profile screens (and the LED module's) open a child window
// over the screen that asks for it; no file declared it.
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>
        /// Shows childWindow over the window holding owner (the main window when owner is in none): a ChildWindow is laid
        /// over that window's content, from which its Close takes it away again; a dialog content opens in its own dialog
        /// window. onClosed runs once it is gone.
        /// </summary>
        public static void ShowChildWindowEx(FrameworkElement owner, Control childWindow, Action onClosed = null)
        {
            if (childWindow is SHDialogContentBase dialog)
            {
                dialog.ShowDialog(owner, onClosed);
                return;
            }

            var window = Window.GetWindow(owner) ?? Application.Current.MainWindow;
            if (!(window.Content is Grid host))
            {
                // The window's content goes into a grid, so the child can lie over it.
                var content = window.Content as UIElement;
                host = new Grid();
                window.Content = host;
                if (content != null)
                {
                    host.Children.Add(content);
                }
            }

            Grid.SetRowSpan(childWindow, Math.Max(1, host.RowDefinitions.Count));
            Grid.SetColumnSpan(childWindow, Math.Max(1, host.ColumnDefinitions.Count));
            if (onClosed != null)
            {
                childWindow.Unloaded += (s, e) => onClosed();
            }

            host.Children.Add(childWindow);
        }
    }
}
