/*
 * Checks the CustomActionData helpers against one shared parsed string. An empty value comes back
 * as is, and only a missing key falls back to the default. Booleans count only "1" as true.
 */
using Microsoft.Deployment.WindowsInstaller;
using Obmevel.Setup.Actions;
using Xunit;

namespace Obmevel.Setup.Actions.Tests
{
    public class CustomActionDataExtensionTests
    {
        /// <summary>
        /// Each key covers one case: EMPTY is present with no value, TRUE is text a plain bool
        /// parse would accept, and ZERO is a present false.
        /// </summary>
        private readonly CustomActionData data = new CustomActionData("NAME=obm;EMPTY=;ONE=1;TRUE=true;ZERO=0");

        [Fact]
        public void GetStringPropertyKeepsEmptyValuesAndDefaultsMissingKeys()
        {
            Assert.Equal("obm", data.GetStringProperty("NAME"));
            Assert.Equal("", data.GetStringProperty("EMPTY", "def"));
            Assert.Equal("def", data.GetStringProperty("MISSING", "def"));
        }

        [Fact]
        public void GetBoolPropertyTakesOnlyOneAsTrue()
        {
            Assert.True(data.GetBoolProperty("ONE"));
            Assert.False(data.GetBoolProperty("TRUE"));
            Assert.True(data.GetBoolProperty("MISSING", true));
        }

        [Fact]
        public void GetBoolPropertyOrNullTellsMissingFromFalse()
        {
            Assert.Null(data.GetBoolPropertyOrNull("MISSING"));
            Assert.False(data.GetBoolPropertyOrNull("ZERO"));
        }
    }
}
