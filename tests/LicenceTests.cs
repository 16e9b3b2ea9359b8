/*
 * Checks that IsLicensed returns false both with no licence file in the data folder and with
 * unrecognised text in license.dat.
 */
using System.IO;
using Xunit;

namespace QuizTrialApplication.Tests
{
    public class LicenceTests : TestSupport
    {
        [Fact]
        public void AMissingOrWrongLicenceKeepsTheProgramInTrial()
        {
            Assert.False(Program.IsLicensed(AppData));
            File.WriteAllText(Path.Combine(AppData, "license.dat"), "not-a-licence");
            Assert.False(Program.IsLicensed(AppData));
        }
    }
}
