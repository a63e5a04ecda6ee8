using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>
    /// The native back end over the stand-in device library: the licence check stays in force and
    /// every device answers as one that is not there. These tests switch cti.Library for their own
    /// run, so they sit in the Hmp collection, which runs one test at a time.
    /// </summary>
    [Collection("Hmp")]
    public class NativeTests
    {
        [Fact]
        public void StartReportsTheExpiredLicenceAndCheckLicenseRefuses()
        {
            cti.Library = Library.CTI32;
            try
            {
                Assert.Equal(-99, cti.Start("cti.log", 0, "", 0));
                Assert.NotEqual(0, cti.CheckLicense());
            }
            finally
            {
                cti.Library = Library.HmpElements;
            }
        }

        [Fact]
        public void WrappersReturnTheFailureValueOrThrowWhenAsked()
        {
            cti.Library = Library.CTI32;
            try
            {
                Assert.Equal(-1, cti.OpenVoicePort("dxxxB1C1", 0, 0));
                string digits = "";
                Assert.Equal(cti.TermCode.TM_ERROR, cti.GetDigits(1, 4, 5m, 1m, "#", ref digits, 1));
                Assert.Equal(cti.DialResult.CR_ERROR, cti.Dial(1, "5551234", cti.CT_CPDIAL, 30m, ""));
                // Cti32.dll's bare exports answer the same way.
                Assert.Equal(cti.TermCode.TM_ERROR, cti.GetSilence(1, 1m));

                cti.throwExceptions = true;
                Assert.Throws<cti.CTIException>(() => cti.GetDigits(1, 4, 5m, 1m, "#", ref digits, 1));
                Assert.Throws<cti.CTIException>(() => cti.Start("cti.log", 0, "", 0));
            }
            finally
            {
                cti.throwExceptions = false;
                cti.Library = Library.HmpElements;
            }
        }
    }
}
