/*
 * View model for choosing whether an incoming descriptor keeps the current identity or takes its
 * own, with a confirmation the user must tick. Labels and IDs are copied from both descriptors at
 * construction and never change. Changing the choice clears the confirmation, so CanConfirm, which
 * mirrors IsConfirmed, stays false until the user confirms again for the newly chosen wording.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DescriptorIdentityChangeDialogModel : INotifyPropertyChanged
    {
        private DescriptorIdentityChoice identityChoice;
        private bool isConfirmed;

        public DescriptorIdentityChangeDialogModel(DescriptorContent currentDescriptor, DescriptorContent incomingDescriptor)
        {
            // Both descriptors are required: null for either one throws before any property is
            // read.
            if (currentDescriptor == null)
            {
                throw new ArgumentNullException(nameof(currentDescriptor));
            }

            if (incomingDescriptor == null)
            {
                throw new ArgumentNullException(nameof(incomingDescriptor));
            }

            // Missing description labels fall back: the current one to its directory name, the
            // incoming one to a fixed text.
            CurrentLabel = currentDescriptor.DeviceDescription?.Label ?? currentDescriptor.DirectoryName;
            IncomingLabel = incomingDescriptor.DeviceDescription?.Label ?? "Imported definition";
            CurrentDescriptorId = currentDescriptor.DescriptorUniqueId;
            IncomingDescriptorId = incomingDescriptor.DescriptorUniqueId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CurrentLabel { get; }

        public string IncomingLabel { get; }

        public Guid CurrentDescriptorId { get; }

        public Guid IncomingDescriptorId { get; }

        public DescriptorIdentityChoice IdentityChoice
        {
            get => identityChoice;
            set
            {
                if (identityChoice == value)
                {
                    return;
                }

                identityChoice = value;
                RaisePropertyChanged(nameof(KeepExistingIdentity));
                RaisePropertyChanged(nameof(ConfirmationText));
                RaisePropertyChanged(nameof(IdentityChoice));
                // Clears the confirmation after each real change. Example: with KeepExisting
                // chosen and the box ticked, switching to another choice sets IsConfirmed to false
                // and changes ConfirmationText to the detach warning.
                ResetConfirmationAfterChoiceChanged();
            }
        }

        public bool KeepExistingIdentity => IdentityChoice == DescriptorIdentityChoice.KeepExisting;

        public bool IsConfirmed
        {
            get => isConfirmed;
            set
            {
                if (isConfirmed == value)
                {
                    return;
                }

                isConfirmed = value;
                RaisePropertyChanged(nameof(IsConfirmed));
                RaisePropertyChanged(nameof(CanConfirm));
            }
        }

        public bool CanConfirm => IsConfirmed;

        /// <summary>
        /// Any choice other than KeepExisting gets the detach warning text.
        /// </summary>
        public string ConfirmationText => KeepExistingIdentity
            ? "I confirm replacing this project while preserving its current identity."
            : "I understand that accepting the new identity may detach existing device instances and settings.";

        private void ResetConfirmationAfterChoiceChanged()
        {
            // Writes the field directly and bypasses the IsConfirmed setter, so the notifications
            // for it and for CanConfirm are raised below instead.
            isConfirmed = false;
            RaisePropertyChanged(nameof(IdentityChoice));
            RaisePropertyChanged(nameof(KeepExistingIdentity));
            RaisePropertyChanged(nameof(IsConfirmed));
            RaisePropertyChanged(nameof(CanConfirm));
            RaisePropertyChanged(nameof(ConfirmationText));
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
