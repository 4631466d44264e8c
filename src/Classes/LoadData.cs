/*
 * Imports article and barcode files from the exchange folder into the SQLite tables. The folder
 * timer calls ExchangeFolderHasFiles and then LoadFiles, which routes each file by name to
 * LoadArts or LoadBarcodes and deletes it afterwards. Both loaders share one connection from
 * SQLiteDB. Without a license they clear the table and stop after COUNT_IN_DEMO rows.
 */
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace NewLandPriceChecker.Classes
{
    internal class LoadData
    {
        /// <summary>
        /// Any file counts, even one LoadFiles ignores; a missing or unreadable folder gives false.
        /// </summary>
        public static bool ExchangeFolderHasFiles()
        {
            try
            {
                if (Directory.GetFiles(Settings.EXCHANGE_DIR).Length > 0) return true;
                return false;
            }
            catch { return false; }
        }

        public static bool LoadFiles()
        {
            try
            {
                string[] files = Directory.GetFiles(Settings.EXCHANGE_DIR);
                if (files == null) return false;

                // The match runs case-insensitively on the full path GetFiles returns, and "arts"
                // is tested first. Files matching neither name stay in the folder. Each loader
                // catches its own errors, so a file is deleted even when its import failed.
                foreach (string fileName in files)
                {
                    if (fileName.ToLower().IndexOf("arts") > -1)
                    {
                        LoadArts(fileName);
                        File.Delete(fileName);
                    }
                    else if (fileName.ToLower().IndexOf("barcodes") > -1)
                    {
                        LoadBarcodes(fileName);
                        File.Delete(fileName);
                    }
                }
                return true;
            }
            catch (Exception ex) { Utils.SaveError("LOAD FILES", ex.Message); return false; }
        }

        public static void LoadArts(string mFileName)
        {
            try
            {
                var file = new StreamReader(mFileName);
                string tmpStr = null;
                // The first line is always consumed as a header: "-" means replace the whole table
                // by inserting every row, anything else means updating rows in place.
                bool isUpdateAll = file.ReadLine() == "-";
                if (isUpdateAll || License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE)
                {
                    SQLQuery.ClearTable("Arts");
                }
                SQLiteConnection conn = SQLiteDB.newInstanse();
                while ((tmpStr = file.ReadLine()) != null)
                {
                    try
                    {
                        // Once the table holds COUNT_IN_DEMO rows (3) the loop ends before
                        // handling the current line.
                        if (License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE && SQLQuery.CountRowsInTable("Arts") >= Settings.COUNT_IN_DEMO) break;
                        // Fields are semicolon-separated and field 0 is unused; a line with fewer
                        // than three fields throws at Name, and only that line is logged and
                        // skipped.
                        string[] arrString = tmpStr.Split(';');
                        Art mArt = new Art();
                        mArt.OutID = arrString[1];
                        mArt.Name = arrString[2];
                        // The dot becomes a comma before parsing with the current culture, so
                        // "12.50" reads as 12.5 where the comma is the decimal separator. An empty
                        // field gives 0; an unparsable or missing fourth field gives -1.
                        try { string priceStr = arrString[3].Replace(".", ","); mArt.Price = (priceStr == "") ? 0 : Double.Parse(priceStr); }
                        catch (Exception ex) { mArt.Price = -1; Utils.SaveError("ART PRICE ERR", ex.Message); }
                        if (isUpdateAll) SQLQuery.InsertArt(conn, mArt);
                        else SQLQuery.UpdateArt(conn, mArt);
                    }
                    catch (Exception ex) { Utils.SaveError("PARSE ART LINE", ex.Message); }
                }
                file.Close();
                SQLiteDB.CloseConnection();
            }
            catch (Exception ex) { Utils.SaveError("LOAD ARTS", ex.Message); }
        }

        public static void LoadBarcodes(string mFileName)
        {
            try
            {
                var file = new StreamReader(mFileName);
                string tmpStr = null;
                bool isUpdateAll = file.ReadLine() == "-";
                if (isUpdateAll || License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE)
                {
                    SQLQuery.ClearTable("Barcodes");
                }
                SQLiteConnection conn = SQLiteDB.newInstanse();
                while ((tmpStr = file.ReadLine()) != null)
                {
                    try
                    {
                        if (License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE && SQLQuery.CountRowsInTable("Barcodes") >= Settings.COUNT_IN_DEMO) break;
                        String[] arrString = tmpStr.Split(';');
                        Barcode mBC = new Barcode();
                        mBC.ArtBarcode = arrString[1];
                        mBC.Measure = arrString[2];
                        // Parsed like prices: the dot becomes a comma, then the current culture
                        // parses it. A failure stores -1.
                        try { mBC.Qty = Double.Parse(arrString[3].Replace(".", ",")); }
                        catch (Exception ex) { mBC.Qty = -1; Utils.SaveError("BC QTY ERROR", ex.Message); }
                        // A line without a fifth field throws here and is skipped.
                        mBC.ArtOutID = arrString[4];
                        if (isUpdateAll) SQLQuery.InsertBarcode(conn, mBC);
                        else SQLQuery.UpdateBarcode(conn, mBC);
                    }
                    catch (Exception ex) { Utils.SaveError("PARSE BARCODE LINE", ex.Message); }
                }
                file.Close();
                SQLiteDB.CloseConnection();
            }
            catch (Exception ex) { Utils.SaveError("LOAD BARCODES", ex.Message); }
        }
    }
}
