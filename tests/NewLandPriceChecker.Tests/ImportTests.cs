/*
 * Checks the import of price data from text files: through the polled exchange folder, and through
 * direct LoadData calls. Each file is written by Drop as a header line ("-" or "update") followed
 * by semicolon-separated rows. Article rows end with OutID, name and price, and barcode rows end
 * with barcode, measure, qty and article OutID. Each test first gets a fresh base from
 * Workspace.NewBase.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using NewLandPriceChecker.Classes;
using Xunit;

namespace NewLandPriceChecker.Tests
{
    public class ImportTests
    {
        private readonly string exchangeDir;

        public ImportTests()
        {
            Workspace.Enter();
            exchangeDir = Path.Combine(Workspace.Dir, "ExchangeDir");
            Directory.CreateDirectory(exchangeDir);
        }

        /// <summary>
        /// Writes the lines over any earlier file of that name and returns its full path, so one
        /// test can drop "a.txt" twice.
        /// </summary>
        private string Drop(string name, params string[] lines)
        {
            string path = Path.Combine(exchangeDir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void ExchangeFolderFilesAreLoadedAndRemoved()
        {
            Workspace.NewBase();
            string arts = Drop("arts.txt", "-", "0;A1;Хлеб;12.50");
            string barcodes = Drop("barcodes.txt", "-", "0;4600001;шт;1;A1");
            string other = Drop("readme.txt", "-");
            Settings.EXCHANGE_DIR = exchangeDir;
            Settings.POLLING_INTERVAL = 1;

            Core.StartListenFolders();
            var watch = Stopwatch.StartNew();
            while ((File.Exists(arts) || File.Exists(barcodes)) && watch.ElapsedMilliseconds < 10000) Thread.Sleep(100);
            Core.StopListenFolders();

            Assert.False(File.Exists(arts) || File.Exists(barcodes));
            // Only the article and barcode files are taken and removed; an unrecognised name is
            // left in place.
            Assert.True(File.Exists(other));
            var art = SQLQuery.GetArtOnBarcode("4600001");
            Assert.Equal("Хлеб", art.Name);
            Assert.Equal(12.5, art.Price);
            // The importer leaves this file, so the test removes it itself.
            File.Delete(other);
        }

        [Fact]
        public void DemoKeepsThreeRowsAndClearsTheTableBeforeEveryImport()
        {
            Workspace.NewBase();
            // Four rows are offered to each table, but the demo keeps three.
            LoadData.LoadArts(Drop("a.txt", "-", "0;A1;a;1", "0;A2;b;1", "0;A3;c;1", "0;A4;d;1"));
            LoadData.LoadBarcodes(Drop("b.txt", "-", "0;1;шт;1;A1", "0;2;шт;1;A1", "0;3;шт;1;A1", "0;4;шт;1;A1"));
            Assert.Equal(3, SQLQuery.CountRowsInTable("Arts"));
            Assert.Equal(3, SQLQuery.CountRowsInTable("Barcodes"));

            // Even with the "update" header, a one-row import leaves exactly one row, so the old
            // three were cleared first.
            LoadData.LoadArts(Drop("a.txt", "update", "0;A9;e;1"));
            LoadData.LoadBarcodes(Drop("b.txt", "update", "0;9;шт;1;A9"));
            Assert.Equal(1, SQLQuery.CountRowsInTable("Arts"));
            Assert.Equal(1, SQLQuery.CountRowsInTable("Barcodes"));
        }

        [Fact]
        public void UnparsablePriceIsStoredAsMinusOneAndLogged()
        {
            Workspace.NewBase();
            Workspace.ClearErrorLogs();
            // "дёшево" is not a number; the row is still stored, with price -1, and the failure is
            // logged as ART PRICE ERR.
            LoadData.LoadArts(Drop("a.txt", "-", "0;A1;Хлеб;дёшево"));
            Assert.Contains("ART PRICE ERR", Workspace.ErrorLogs());

            // A barcode is loaded only so the article can be looked up by barcode.
            LoadData.LoadBarcodes(Drop("b.txt", "-", "0;4600001;шт;1;A1"));
            Assert.Equal(-1, SQLQuery.GetArtOnBarcode("4600001").Price);
        }
    }
}
