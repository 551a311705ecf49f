using System;
using System.Collections.Generic;
using SimHub.Licensing.Internal;

namespace SimHub.Licensing
{
    /// <summary>
    /// One licence as GlobalLicenseManager keeps and stores it: the key it was given as (the signed
    /// validation answer) and the status that key was found to have.
    /// </summary>
    public class Licence
    {
        private readonly string _key;
        private LicenceStatus _status;
        private bool _addonsExpired;

        public Licence(string key)
        {
            _key = key;
        }

        public string GrantedLicenseKey()
        {
            return _key;
        }

        internal LicenceStatus Status()
        {
            return _status;
        }

        internal void Status(LicenceStatus status)
        {
            _status = status;
        }

        /// <summary>
        /// A licence that ends at a date its key names. An expired one is still shown (as expired),
        /// where a key without a valid licence is not.
        /// </summary>
        internal bool IsTrial()
        {
            return _status != null && _status.ExpireDate() != DateTime.MaxValue;
        }

        /// <summary>
        /// The update event marks the add-ons (features) of an expired licence as expired.
        /// </summary>
        internal void AddAddons(bool expired)
        {
            _addonsExpired = expired;
        }

        internal bool AddonsExpired()
        {
            return _addonsExpired;
        }
    }

    /// <summary>
    /// What the licence dialogs show of one licence.
    /// </summary>
    public class LicenceInfo
    {
        private readonly Licence _licence;

        public LicenceInfo(Licence licence, List<Licence> licences)
        {
            _licence = licence;
        }

        public bool IsExpired => _licence.AddonsExpired() || _licence.Status().IsExpired();
    }

    public class BannedLicenceException : Exception
    {
        public BannedLicenceException() : base(LicensingStrings.BannedLicenceMessage())
        {
        }
    }
}
