using System;
using System.Linq;
using SimHub.Licensing;
using Xunit;

namespace SimHub.Tests.Licensing
{
    // No licence can be signed here (no key is made), so these hold the checks from the refusing side.
    // Nothing is stored: SetStorage is never called, and no request leaves this machine.
    public class GlobalLicenseManagerTests
    {
        // A licence in the current form that names Base and Motion and never ends, but is not signed.
        private const string UnsignedLicence =
            "<response><licence id=\"0f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Tester\" keyVersion=\"2\" features=\"Base,Motion\" /></response>";

        [Fact]
        public void WithoutLicenceNothingIsLicensedAndTheMotionTrialRunsAtMostItsLength()
        {
            Assert.False(GlobalLicenseManager.HasBaseLicense);
            Assert.False(GlobalLicenseManager.HasMotionLicence());
            Assert.False(GlobalLicenseManager.HasActiveMotionLicence());

            GlobalLicenseManager.StartMotionTrial();
            try
            {
                Assert.True(GlobalLicenseManager.MotionTrialActive());
                // Without a Base licence the trial lasts 10 minutes.
                Assert.InRange(GlobalLicenseManager.MotionTrialRemainingTime(), TimeSpan.FromTicks(1), TimeSpan.FromMinutes(10));
            }
            finally
            {
                GlobalLicenseManager.SuspendMotionTrial();
            }

            Assert.False(GlobalLicenseManager.MotionTrialActive());
        }

        [Fact]
        public void AnUnsignedLicenceIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => GlobalLicenseManager.AddLicence(UnsignedLicence));
            Assert.ThrowsAny<Exception>(() => GlobalLicenseManager.GetLicenceInfos(UnsignedLicence));

            Assert.Empty(GlobalLicenseManager.GetLicenceInfos());
            Assert.False(GlobalLicenseManager.HasBaseLicense);
            Assert.False(GlobalLicenseManager.HasMotionLicence());
        }

        [Fact]
        public void LicenseManagerRefusesAnUnsignedLicence()
        {
            LicenseManager.SetKey("<licence id=\"0f8fad5b-d9cb-469f-a165-70867728950e\" name=\"Tester\" />");

            Assert.False(LicenseManager.IsValid);
            Assert.Equal("UNLICENSED", LicenseManager.LicensedTo);
            Assert.Null(LicenseManager.LicenseId);
        }
    }
}
