using System.ComponentModel;
using System.Linq;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models
{
    public partial class SimulatedMotionState
    {
        /// <summary>
        /// Any change of an axis value renews IsNeutral: neutral while every axis stands at 0.
        /// </summary>
        private void SimulatedMotionState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsNeutral)) return;
            IsNeutral = this.GetAllAxis().All(a => a.Value == 0);
        }
    }
}
