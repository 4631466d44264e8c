using System;
using System.Collections.Generic;
using System.Threading;
using NewLandPriceChecker.Classes;
using NewLandPriceChecker.Classes.Objects;
using Xunit;

namespace NewLandPriceChecker.Tests
{
    public class ServerTests : IDisposable
    {
        private const string LongName = "Молоко ультрапастеризованное 3,2%";

        public ServerTests()
        {
            Workspace.Enter();
            StartWithBase();
        }

        private void StartWithBase()
        {
            Workspace.NewBase();
            var conn = SQLiteDB.newInstanse();
            SQLQuery.InsertArt(conn, new Art { OutID = "A1", Name = "Хлеб", Price = 12.5 });
            SQLQuery.InsertArt(conn, new Art { OutID = "A2", Name = LongName, Price = 80 });
            SQLQuery.InsertBarcode(conn, new Barcode { ArtBarcode = "4600001", Measure = "шт", Qty = 1, ArtOutID = "A1" });
            SQLQuery.InsertBarcode(conn, new Barcode { ArtBarcode = "4600002", Measure = "шт", Qty = 1, ArtOutID = "A2" });
            SQLQuery.InsertBarcode(conn, new Barcode { ArtBarcode = "4600009", Measure = "шт", Qty = 1, ArtOutID = "GONE" });
            // The connection is closed before the server starts, so the server opens its own.
            SQLiteDB.CloseConnection();

            Core.Devices = new List<Device> { new Device("Терминал", "127.0.0.1", "Android") };
            // The port comes from the Terminal helper so both ends use the same one.
            Settings.SERVER_PORT = Terminal.ServerPort;
            Server.StartServer();
        }

        public void Dispose()
        {
            Server.StopServer();
            // Core.Devices is static; it is reset so the registered terminal does not leak into
            // other test classes.
            Core.Devices = new List<Device>();
            // The aborted listener logs its end; let it finish before another test reads the logs.
            Thread.Sleep(200);
        }

        [Fact]
        public void TerminalBarcodeIsAnsweredWithNameAndPrice()
        {
            using (var terminal = new Terminal())
            {
                Assert.Equal("ДЕМО: Хлеб;12,50демо", terminal.Scan("4600001"));
            }
        }

        [Fact]
        public void LinuxTerminalGetsTemplateWithNameCutIntoLinesOf24()
        {
            // The device's OS is read for each request, so switching it on the shared list changes
            // the reply format.
            Core.Devices[0].OS = Core.DeviceOS.Linux;
            string name = "ДЕМО: " + LongName;
            using (var terminal = new Terminal())
            {
                // The 39-character marked name is split into a 24-character line and a
                // 15-character line, each ended by a carriage return.
                Assert.Equal("\u001BC0\x1b%\u001BB3" + name.Substring(0, 24) + "\r" + name.Substring(24) + "\r" + "\u001BB7\x1b.880,00демо\x03",
                    terminal.Scan("4600002"));
            }
        }

        [Fact]
        public void UnknownBarcodeOrArticleIsNotFound()
        {
            using (var terminal = new Terminal())
            {
                Assert.Equal("NOT_FOUND", terminal.Scan("999"));
                // A barcode whose article row is missing is answered the same way as an unknown
                // barcode.
                Assert.Equal("NOT_FOUND", terminal.Scan("4600009"));
                Core.Devices[0].OS = Core.DeviceOS.Linux;
                Assert.Equal("\u001BC0\x1b%\u001BB4\x1b.4Товар не найден\x03", terminal.Scan("4600009"));
            }
        }

        [Fact]
        public void UnregisteredAddressGetsNoReply()
        {
            Core.Devices[0].IP = "127.0.0.2";
            using (var terminal = new Terminal())
            {
                // The listed address no longer matches the caller's, so the server sends nothing;
                // Scan gives null after the 1000 ms wait.
                Assert.Null(terminal.Scan("4600001", 1000));
            }
        }

        [Fact]
        public void DemoServerEmptiesBothTablesPastThreeBarcodes()
        {
            var conn = SQLiteDB.newInstanse();
            // This fourth barcode takes the base past the demo's three.
            SQLQuery.InsertBarcode(conn, new Barcode { ArtBarcode = "4600004", Measure = "шт", Qty = 1, ArtOutID = "A1" });
            SQLiteDB.CloseConnection();
            using (var terminal = new Terminal())
            {
                // The first reply is not checked; by the second scan the tables have been emptied.
                terminal.Scan("4600001");
                Assert.Equal("NOT_FOUND", terminal.Scan("4600001"));
            }
            Assert.Equal(0, SQLQuery.CountRowsInTable("Arts"));
        }

        [Fact]
        public void ServerServesAgainAfterStopAndStart()
        {
            // The listener must be able to restart after a stop in the same process.
            Server.StopServer();
            Assert.False(Server.ServerIsStarted);
            Server.StartServer();
            Assert.True(Server.ServerIsStarted);
            using (var terminal = new Terminal())
            {
                Assert.Equal("ДЕМО: Хлеб;12,50демо", terminal.Scan("4600001"));
            }
        }
    }
}
