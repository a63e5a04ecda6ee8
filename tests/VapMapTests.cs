using CTI32NetLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CTI32Tests
{
    /// <summary>The prompt indices that PlayNumber, PlayChars and PlayTime build from the shipped EnglishVapMap.xml.</summary>
    public class VapMapTests
    {
        readonly VapMap map = new VapMap("EnglishVapMap.xml");

        [Fact]
        public void NumbersAreSpokenByTheirStyle()
        {
            // Standard: digit by digit, with "point" (103).
            Assert.Equal("3,7,4,5,103,5,6", map.MapNumber("3745.56", FormatSpoken.Standard));
            // Intelligently: groups with "hundred" (100) and "thousand" (101); a zero group is not spoken.
            Assert.Equal("4,100,53", map.MapNumber("453", FormatSpoken.Intelligently));
            Assert.Equal("2,101,7", map.MapNumber("2007", FormatSpoken.Intelligently));
            Assert.Equal("0", map.MapNumber("0", FormatSpoken.Intelligently));
            // Currency: "dollars_and" (107) before the cents (109); one dollar is singular (104).
            Assert.Equal("1,101,2,100,50,107,50,109", map.MapNumber("1250.5", FormatSpoken.Currency));
            Assert.Equal("1,104", map.MapNumber("1", FormatSpoken.Currency));
            // Whole thousands: no zero after the thousand, and "dollars" (105) alone.
            Assert.Equal("1,101,105", map.MapNumber("1000", FormatSpoken.Currency));
            Assert.Equal("2,101", map.MapNumber("2000", FormatSpoken.Intelligently));
        }

        [Fact]
        public void CharactersAndWordsMapCaseInsensitivelyAndUnknownKeysDropOut()
        {
            Assert.Equal("401,428,7,111", map.MapEntries(new[] { "a", "#", "7", "PM", "~" }));
        }
    }
}
