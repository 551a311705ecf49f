/*
 * Holds the plugin's bindable state. This covers the live orientation preview, the output types
 * that were found, and a collection of outputs. Assigning either property raises PropertyChanged
 * only when the new value differs from the old one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Core.Models
{
    public class MainModel : INotifyPropertyChanged
    {
        public MotionStatus MotionStatus { get => StrongReferenceMotionStatus; set => SetField(ref StrongReferenceMotionStatus, value, new PropertyChangedEventArgs("MotionStatus")); }
        public List<MotionOutputInterfaceDescriptionModel> AvailableOutputs { get => StrongReferenceAvailableOutputs; set => SetField(ref StrongReferenceAvailableOutputs, value, new PropertyChangedEventArgs("AvailableOutputs")); }

        private MotionStatus StrongReferenceMotionStatus = new MotionStatus();
        /// <summary>
        /// A plain field, so it raises no PropertyChanged on reassignment; only changes to the
        /// collection's contents are observable.
        /// </summary>
        public ObservableCollection<MotionOutput> Outputs = new ObservableCollection<MotionOutput>();
        private List<MotionOutputInterfaceDescriptionModel> StrongReferenceAvailableOutputs;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so reference types compare by reference unless they override Equals,
        /// and assigning the same list again raises no event.
        /// </summary>
        private void SetField<T>(ref T field, T value, PropertyChangedEventArgs eventArgs)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(eventArgs);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
