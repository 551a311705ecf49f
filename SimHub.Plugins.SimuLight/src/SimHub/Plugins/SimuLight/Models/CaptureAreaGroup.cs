/*
 * Pairs an optional title with a list of capture areas, both fixed at construction; the declared
 * PropertyChanged event is never raised.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SimHub.Plugins.SimuLight.Models
{
    public class CaptureAreaGroup : INotifyPropertyChanged
    {
        #region PropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        public CaptureAreaGroup(string? title, IList<CaptureArea> areas)
        {
            Title = title;
            Areas = areas;
        }

        public string? Title { get; }

        public IList<CaptureArea> Areas { get; }
    }
}
