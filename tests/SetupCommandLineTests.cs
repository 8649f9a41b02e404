/*
 * Runs setup.exe in the temporary folder and checks its output: a switch without its dash prints
 * an error and the usage, no command prints the usage alone, and both exit with 1.
 */
using Xunit;

namespace DalteRia.Tests
{
    public class SetupCommandLineTests
    {
        [Fact]
        public void BadSwitchPrintsErrorAndUsageAndFails()
        {
            int rc = SetupRunner.Run(null, out string output, "i");
            Assert.Equal(1, rc);
            Assert.Contains("SETUP - Setup for", output);
            Assert.Contains("Error - All switch must begin with a '-X'", output);
            Assert.Contains("-k:KEY  Set the registration key", output);
        }

        [Fact]
        public void NoCommandPrintsUsage()
        {
            int rc = SetupRunner.Run(null, out string output);
            Assert.Equal(1, rc);
            Assert.Contains("setup -i|-u|-c|-k[:key]", output);
            Assert.DoesNotContain("Error -", output);
        }
    }
}
