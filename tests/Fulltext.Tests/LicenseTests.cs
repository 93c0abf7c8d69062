/*
 * Checks that the worker manager refuses to start without a licence file. It also checks that the
 * licence reader rejects a file with no signature, one whose signature cannot be verified, and one
 * that is not a licence at all. Each case expects a LicenseException whose message names the
 * reason.
 */
using System;
using System.ComponentModel;
using System.IO;
using inPoint.Fulltext;
using Nornenia.License;
using Xunit;

namespace Fulltext.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WorkerManagerRefusesWithoutLicence()
        {
            string dir = TestEnv.NewTempDir();
            string config = TestEnv.WriteConfig(dir, "http://127.0.0.1:1", "unused");
            // No licence file lies beside the test configuration, so construction fails and the
            // message names the licence file it looked for.
            var ex = Assert.Throws<LicenseException>(() => new WorkerManager("fulltext", config));
            Assert.Contains("Nornenia.lic", ex.Message);
        }

        [Fact]
        public void UnsignedOrUnverifiableLicenceFilesAreRefused()
        {
            string dir = TestEnv.NewTempDir();
            string unsigned = Path.Combine(dir, "unsigned.lic");
            File.WriteAllText(unsigned, "<NorneniaLicense customerName=\"x\" expirationDate=\"2099-01-01\"><Module name=\"NORNENIA-STORAGE\"/></NorneniaLicense>");
            Assert.Contains("not signed", Assert.Throws<LicenseException>(() => NorneniaLicenseProvider.ReadLicense(unsigned)).Message);

            string signed = Path.Combine(dir, "signed.lic");
            // The Signature element is present but empty, which gives a different error from
            // having no signature.
            File.WriteAllText(signed, "<NorneniaLicense customerName=\"x\" expirationDate=\"2099-01-01\"><Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"/></NorneniaLicense>");
            Assert.Contains("cannot be checked", Assert.Throws<LicenseException>(() => NorneniaLicenseProvider.ReadLicense(signed)).Message);

            // A configuration file is valid XML but not a licence document.
            Assert.Contains("is not a licence", Assert.Throws<LicenseException>(() => NorneniaLicenseProvider.ReadLicense(TestEnv.WriteConfig(dir, "http://x", "y"))).Message);
        }
    }
}
