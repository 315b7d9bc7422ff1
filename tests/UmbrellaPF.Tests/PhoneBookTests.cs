using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The address book capabilities of the web-API layer (ADKCorePCL): lookups of general books.</summary>
    public class PhoneBookTests
    {
        [Fact]
        public void GeneralBookChecker_MatchesNameAndType()
        {
            var checker = new BrGeneralBookChecker<BrBdiGeneralBook>("book", "fax");

            Assert.True(checker.Equal(new BrBdiGeneralBook { Name = "book", BdiType = "fax" }));
            Assert.False(checker.Equal(new BrBdiGeneralBook { Name = "book", BdiType = "email" }));
        }
    }
}
