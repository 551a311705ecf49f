using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SimHub.Licensing.Internal
{
    /// <summary>
    /// A validation answer: one XML document that holds the licence element and an XML signature
    /// over the whole document. The element's attributes id, name, expiration and type say whose
    /// licence it is and how long and of what type; its other attributes are the licence's
    /// attributes (key version, features).
    /// </summary>
    internal class LicenceResponse
    {
        private static readonly string[] OwnAttributes = { "id", "name", "expiration", "type" };

        private readonly XmlElement _licence;
        private readonly bool _signatureValid;
        private Action<DateTime> _expiredHandler;
        private bool _expiredNotified;

        internal LicenceResponse(XmlDocument document, XmlElement licence, string publicKey)
        {
            _licence = licence ?? throw new Exception(LicensingStrings.InvalidLicenceMessage());
            _signatureValid = VerifySignature(document, publicKey);
        }

        /// <summary>
        /// True only when the document holds one signature, that signature covers the whole
        /// document (so no part of it can be read unsigned), and it verifies against the RSA public
        /// key given in its XML form. Any error counts as not verified.
        /// </summary>
        private static bool VerifySignature(XmlDocument document, string publicKey)
        {
            try
            {
                var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                {
                    return false;
                }

                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
                {
                    return false;
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    return signedXml.CheckSignature(rsa);
                }
            }
            catch
            {
                return false;
            }
        }

        internal bool IsSignatureValid()
        {
            return _signatureValid;
        }

        internal Dictionary<string, string> Attributes()
        {
            var attributes = new Dictionary<string, string>();
            foreach (XmlAttribute attribute in _licence.Attributes)
            {
                if (Array.IndexOf(OwnAttributes, attribute.Name) < 0 && attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                {
                    attributes[attribute.Name] = attribute.Value;
                }
            }

            return attributes;
        }

        /// <summary>
        /// Guid.Empty when the licence names no id.
        /// </summary>
        internal Guid LicenseId()
        {
            return Guid.TryParse(_licence.GetAttribute("id"), out var id) ? id : Guid.Empty;
        }

        internal string Name()
        {
            return _licence.GetAttribute("name");
        }

        /// <summary>
        /// In UTC. A licence without an expiration never ends (DateTime.MaxValue); one whose
        /// expiration can't be read has ended (DateTime.MinValue).
        /// </summary>
        internal DateTime ExpireDate()
        {
            if (!_licence.HasAttribute("expiration"))
            {
                return DateTime.MaxValue;
            }

            return DateTime.TryParse(_licence.GetAttribute("expiration"), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date)
                ? date
                : DateTime.MinValue;
        }

        /// <summary>
        /// None when the licence names no type; throws for a type that is not one of LicenseType.
        /// </summary>
        internal Rhino.Licensing.LicenseType LicenseType()
        {
            if (!_licence.HasAttribute("type"))
            {
                return Rhino.Licensing.LicenseType.None;
            }

            if (Enum.TryParse(_licence.GetAttribute("type"), out Rhino.Licensing.LicenseType type)
                && Enum.IsDefined(typeof(Rhino.Licensing.LicenseType), type))
            {
                return type;
            }

            throw new FormatException(LicensingStrings.InvalidLicenceMessage());
        }

        internal void SetLicenseExpiredHandler(Action<DateTime> handler)
        {
            _expiredHandler = handler;
        }

        /// <summary>
        /// Signed and not past its expiration. The first check that finds it expired tells the
        /// expired handler, once.
        /// </summary>
        internal bool IsValid()
        {
            if (!_signatureValid)
            {
                return false;
            }

            var expireDate = ExpireDate();
            if (expireDate <= DateTime.UtcNow)
            {
                if (!_expiredNotified)
                {
                    _expiredNotified = true;
                    _expiredHandler?.Invoke(expireDate);
                }

                return false;
            }

            return true;
        }

        internal void EnsureValid()
        {
            if (!IsValid())
            {
                throw new Exception(LicensingStrings.InvalidLicenceMessage());
            }
        }
    }

    /// <summary>
    /// Reads a validation answer. Both forms are checked against the licences' public key: the
    /// current one holds the licence at LicensingStrings.LicenceNodeXPath(), the legacy one is the
    /// licence element itself.
    /// </summary>
    internal static class LicenceResponseParser
    {
        internal static LicenceResponse Parse(string validationResult)
        {
            var document = Load(validationResult);
            return new LicenceResponse(document, document.SelectSingleNode(LicensingStrings.LicenceNodeXPath()) as XmlElement, LicenseManager.PublicKey);
        }

        internal static LicenceResponse ParseLegacy(string validationResult)
        {
            var document = Load(validationResult);
            return new LicenceResponse(document, document.DocumentElement, LicenseManager.PublicKey);
        }

        /// <summary>
        /// White space is kept, as the signature covers it; external entities are never resolved.
        /// </summary>
        internal static XmlDocument Load(string xml)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.LoadXml(xml);
            return document;
        }
    }

    internal static class LicensingStrings
    {
        internal static string LicenceNodeXPath() => "/response/licence";

        internal static string FeaturesKey() => "features";

        internal static string KeyVersionKey() => "keyVersion";

        internal static string UnauthorizedEventName() => nameof(UnauthorizedProviderEvents.ExternalLoaded);

        internal static string InvalidLicenceMessage() => "This licence is not valid.";

        internal static string BannedLicenceMessage() => "This licence has been revoked.";

        internal static string LicenceExpiredMessage() => "This licence has expired.";

        internal static string LicenceExpiredCaption() => "Licence expired";
    }
}
