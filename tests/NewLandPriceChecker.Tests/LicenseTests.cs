/*
 * Checks how License.Initialization sets its static state when no valid licence file is present.
 * Its ID is the processor ID, which the System.Management stub reports as the machine name.
 */
using System;
using System.IO;
using NewLandPriceChecker.Classes;
using Xunit;

namespace NewLandPriceChecker.Tests
{
    public class LicenseTests
    {
        public LicenseTests()
        {
            Workspace.Enter();
        }

        [Fact]
        public void WithoutLicenceFileTheProgramRunsInDemo()
        {
            License.Initialization();
            Assert.Equal(Environment.MachineName, License.ID);
            Assert.Equal(Utils.TYPE_LIC.NONE, License.CURRENT_LICENCE);
            // With no file, the demo allows a single device.
            Assert.Equal("Файл лицензии не найден", License.LICENCE_MSG);
            Assert.Equal(1, License.COUNT_ALLOWED_DEVICE);
        }

        [Fact]
        public void LicenceFileThatDoesNotDecryptIsAReadError()
        {
            string file = Path.Combine(Workspace.Dir, "pricechecker.lic");
            // The plain text is not what License.EncryptText produces, so decoding it fails and a
            // read error is reported instead of a licence.
            File.WriteAllText(file, Environment.MachineName + ";5");
            try
            {
                License.Initialization();
                Assert.Equal(Utils.TYPE_LIC.NONE, License.CURRENT_LICENCE);
                Assert.Equal("Ошибка чтения лицензии!", License.LICENCE_MSG);
            }
            finally { File.Delete(file); }
        }
    }
}
