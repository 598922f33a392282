using Obmevel.Setup.Actions;
using Xunit;

namespace Obmevel.Setup.Actions.Tests
{
    public class CheckTargetDirTests
    {
        // The rest of Check needs Windows ACLs, which Mono lacks.
        [Fact]
        public void CheckRefusesAnEmptyDirectory()
        {
            Assert.Equal("Unknown directory", CheckTargetDir.Check("", null));
        }
    }
}
