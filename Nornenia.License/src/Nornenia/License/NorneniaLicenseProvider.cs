using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Nornenia.License
{
    /// <summary>
    /// Reads and checks the product licence: an XML file signed by the vendor (XML signature, RSA),
    /// by default "Nornenia.lic" in the program folder, or the file named by the appSetting
    /// "Nornenia.LicenseFile". It fills a NorneniaLicense with the customer, creation and
    /// expiration dates, the allowed computers and the licensed modules:
    /// <code>
    /// &lt;NorneniaLicense customerName=".." customerId=".." customerProject=".."
    ///                  creationDate="2026-01-31" expirationDate="2027-01-31" creator=".."
    ///                  allowedComputers="10.0.0.1;10.0.0.10-10.0.0.20"&gt;
    ///   &lt;Notes&gt;..&lt;/Notes&gt;
    ///   &lt;Module name="NORNENIA-STORAGE"&gt;&lt;Value name="Users" type="System.Int32"&gt;50&lt;/Value&gt;&lt;/Module&gt;
    ///   &lt;Signature xmlns="http://www.w3.org/2000/09/xmldsig#"&gt;..&lt;/Signature&gt;
    /// &lt;/NorneniaLicense&gt;
    /// </code>
    /// A licence counts only when its signature verifies with the vendor's public key, it has not
    /// expired (NorneniaLicense.IsAllowedDate) and this computer is allowed (IsAllowedComputer).
    /// The vendor's public key is not part of this source tree, so no licence file verifies here.
    /// </summary>
    public class NorneniaLicenseProvider : LicenseProvider
    {
        public const string LicenseFileSetting = "Nornenia.LicenseFile";
        public const string DefaultLicenseFile = "Nornenia.lic";

        /// <summary>
        /// The vendor's public RSA key (XML form) that licence signatures are checked with. It is
        /// delivered with the product's signed build and is not part of this source tree.
        /// </summary>
        internal static string VendorPublicKeyXml = null;

        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                NorneniaLicense license = ReadLicense(GetLicenseFile());
                CheckLicense(license);
                return license;
            }
            catch (LicenseException)
            {
                if (allowExceptions)
                    throw;
                return null;
            }
            catch (Exception ex)
            {
                if (allowExceptions)
                    throw new LicenseException(type, instance, "The licence could not be read: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>The licence file: the appSetting Nornenia.LicenseFile, else Nornenia.lic in the program folder.</summary>
        public static string GetLicenseFile()
        {
            string file = ConfigurationManager.AppSettings[LicenseFileSetting];
            if (string.IsNullOrEmpty(file))
                file = DefaultLicenseFile;
            if (!Path.IsPathRooted(file))
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            return file;
        }

        /// <summary>Reads a licence file (its signature is checked, the dates and computers are not).</summary>
        public static NorneniaLicense ReadLicense(string licenseFile)
        {
            if (!File.Exists(licenseFile))
                throw new LicenseException(typeof(NorneniaLicense), null, "There is no licence file '" + licenseFile + "'.");

            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.Load(licenseFile);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.LocalName != "NorneniaLicense")
                throw new LicenseException(typeof(NorneniaLicense), null, "The file '" + licenseFile + "' is not a licence.");

            VerifySignature(doc, licenseFile);

            var license = new NorneniaLicense
            {
                LicenseFile = licenseFile,
                CustomerName = root.GetAttribute("customerName"),
                CustomerId = root.GetAttribute("customerId"),
                CustomerProject = root.GetAttribute("customerProject"),
                Creator = root.GetAttribute("creator"),
                AllowedComputers = root.GetAttribute("allowedComputers"),
                CreationDate = ParseDate(root.GetAttribute("creationDate"), DateTime.MinValue),
                ExpirationDate = ParseDate(root.GetAttribute("expirationDate"), DateTime.MinValue),
            };

            var modules = new Dictionary<string, NorneniaLicenseModule>(StringComparer.InvariantCultureIgnoreCase);
            foreach (XmlNode node in root.ChildNodes)
            {
                var element = node as XmlElement;
                if (element == null)
                    continue;
                if (element.LocalName == "Notes")
                {
                    license.Notes = element.InnerText;
                }
                else if (element.LocalName == "Module")
                {
                    var data = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (XmlNode valueNode in element.ChildNodes)
                    {
                        var value = valueNode as XmlElement;
                        if (value == null || value.LocalName != "Value")
                            continue;
                        string typeName = value.GetAttribute("type");
                        Type valueType = string.IsNullOrEmpty(typeName) ? typeof(string) : Type.GetType(typeName, true);
                        data[value.GetAttribute("name")] = Convert.ChangeType(value.InnerText, valueType, CultureInfo.InvariantCulture);
                    }
                    var module = new NorneniaLicenseModule { Name = element.GetAttribute("name") };
                    module.moduleData = new NorneniaReadOnlyDictionary<string, object>(data);
                    modules[module.Name] = module;
                }
            }
            license.moduleMap = new NorneniaReadOnlyDictionary<string, NorneniaLicenseModule>(modules);
            return license;
        }

        /// <summary>Refuses a licence that has expired or does not allow this computer.</summary>
        public static void CheckLicense(NorneniaLicense license)
        {
            if (!license.IsAllowedDate)
                throw new LicenseException(typeof(NorneniaLicense), null, "The licence '" + license.LicenseFile + "' expired on " + license.ExpirationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".");
            if (!license.IsAllowedComputer)
                throw new LicenseException(typeof(NorneniaLicense), null, "The licence '" + license.LicenseFile + "' does not allow this computer.");
        }

        private static void VerifySignature(XmlDocument doc, string licenseFile)
        {
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
                throw new LicenseException(typeof(NorneniaLicense), null, "The licence '" + licenseFile + "' is not signed.");
            if (string.IsNullOrEmpty(VendorPublicKeyXml))
                throw new LicenseException(typeof(NorneniaLicense), null, "The signature of the licence '" + licenseFile + "' cannot be checked: the vendor's public key is not part of this build.");

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(VendorPublicKeyXml);
                var signed = new SignedXml(doc);
                signed.LoadXml((XmlElement)signatures[0]);
                if (!signed.CheckSignature(rsa))
                    throw new LicenseException(typeof(NorneniaLicense), null, "The signature of the licence '" + licenseFile + "' is not valid.");
            }
        }

        private static DateTime ParseDate(string text, DateTime defaultValue)
        {
            DateTime value;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out value))
                return value;
            return defaultValue;
        }
    }
}
