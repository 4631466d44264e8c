/*
 * Checks that the terminal list survives a save to devices.pcs and a reload with Core.InitDevices.
 * It also checks that a stored line holding only name and address is read back as a Linux
 * terminal.
 */
using System.Collections.Generic;
using System.IO;
using NewLandPriceChecker.Classes;
using NewLandPriceChecker.Classes.Objects;
using Xunit;

namespace NewLandPriceChecker.Tests
{
    public class DevicesTests
    {
        private readonly string file;

        public DevicesTests()
        {
            Workspace.Enter();
            file = Path.Combine(Workspace.Dir, "devices.pcs");
        }

        [Fact]
        public void TerminalListIsKeptBetweenStarts()
        {
            Core.Devices = new List<Device> { new Device("Касса 1", "127.0.0.5", "Android") };
            Core.SaveDevices();
            // The name must not appear in the saved text, so SaveDevices writes lines in the form
            // License.EncryptText produces, as the second test builds by hand.
            Assert.DoesNotContain("Касса", File.ReadAllText(file));

            // Emptying the list first proves the single device asserted below came from the file
            // and not from memory.
            Core.Devices = new List<Device>();
            Core.InitDevices();
            Device device = Assert.Single(Core.Devices);
            Assert.Equal("Касса 1", device.Name);
            Assert.Equal("127.0.0.5", device.IP);
            Assert.Equal(Core.DeviceOS.Android, device.OS);
        }

        [Fact]
        public void SavedLineWithoutOsIsLinuxTerminal()
        {
            // Only two fields after decryption, name and address; with the third field missing,
            // InitDevices falls back to Linux.
            File.WriteAllText(file, License.EncryptText("Касса 2;127.0.0.6"));
            Core.InitDevices();
            Assert.Equal(Core.DeviceOS.Linux, Assert.Single(Core.Devices).OS);
        }
    }
}
