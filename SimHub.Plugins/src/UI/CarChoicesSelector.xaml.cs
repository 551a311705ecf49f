/*
 * Event data holding a car choice list that starts empty; the list reference is fixed but its
 * contents can change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SimHub.Plugins.Styles;
using System.Windows.Controls;


namespace SimHub.Plugins.UI
{
    public class ExternalCarChoicesArgs: EventArgs
    {
        public List<CarChoice> CarChoices { get; } = new List<CarChoice>();
    }
}
