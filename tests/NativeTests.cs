using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>
    /// The native back end over the stand-in device library, whose devices answer as ones that
    /// are not there. These tests switch cti.Library for their own run, so they sit in the Hmp
    /// collection, which runs one test at a time.
    /// </summary>
    [Collection("Hmp")]
    public class NativeTests
    {
        [Fact]
        public void WrappersThrowOnTheFailureValueWhenAsked()
        {
            cti.Library = Library.CTI32;
            cti.throwExceptions = true;
            try
            {
                string digits = "";
                Assert.Throws<cti.CTIException>(() => cti.GetDigits(1, 4, 5m, 1m, "#", ref digits, 1));
                Assert.Throws<cti.CTIException>(() => cti.Start("cti.log", 0, "", 0));
                // A failed talker query is reported, with no talkers.
                cti.throwExceptions = false;
                Assert.Equal(-1, cti.ConfGetTalkers(1, 1, out int[] talkers));
                Assert.Null(talkers);
            }
            finally
            {
                cti.throwExceptions = false;
                cti.Library = Library.HmpElements;
            }
        }
    }
}
