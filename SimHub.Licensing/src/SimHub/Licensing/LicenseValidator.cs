using System;
using SimHub.Licensing.Internal;

namespace SimHub.Licensing
{
    /// <summary>
    /// Checks a serialized licence (a signed licence document in the legacy form that
    /// LicenceResponseParser reads) against the public key, and then tells whose licence it is.
    /// </summary>
    internal class LicenseValidator
    {
        private readonly string _publicKey;
        private readonly string _serializedLicense;

        internal LicenseValidator(string publicKey, string serializedLicense)
        {
            _publicKey = publicKey;
            _serializedLicense = serializedLicense;
        }

        internal Guid UserId { get; private set; }

        internal string Name { get; private set; }

        /// <summary>
        /// Throws unless the licence's signature verifies against the public key and the licence has
        /// not expired.
        /// </summary>
        internal void AssertValidLicense()
        {
            var document = LicenceResponseParser.Load(_serializedLicense);
            var response = new LicenceResponse(document, document.DocumentElement, _publicKey);
            response.EnsureValid();
            UserId = response.LicenseId();
            Name = response.Name();
        }
    }
}
