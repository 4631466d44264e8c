/*
 * Reads and writes the local SQLite price database: counting and clearing tables, looking up a
 * product by a scanned barcode, and inserting or updating products and barcodes during a sync. The
 * lookup and table helpers get their own connection from SQLiteDB.newInstanse and close it with
 * SQLiteDB.CloseConnection. The sync methods work on a connection the caller passes in and leave
 * it open. Every method catches its own exceptions, writes them through Utils.SaveError and
 * returns a neutral value (nothing, 0 or null) instead of throwing.
 */
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace NewLandPriceChecker.Classes
{
    public static class SQLQuery
    {
        /// <summary>
        /// The where text is appended right after the table name with no keyword or space added, so
        /// callers pass the whole clause, e.g. " WHERE ID = 3". With null, every row of the table
        /// is deleted.
        /// </summary>
        public static void ClearTable(String mTable, String where = null)
        {
            try
            {
                SQLiteConnection connect = SQLiteDB.newInstanse();
                // When no connection is obtained, nothing is deleted and nothing is logged.
                if (connect != null)
                {
                    SQLiteCommand cmdAdd = connect.CreateCommand();
                    cmdAdd.CommandText = "DELETE FROM " + mTable + (where == null ? "" : where);
                    cmdAdd.ExecuteNonQuery();

                    SQLiteDB.CloseConnection();
                }
            }
            catch (Exception e)
            {
                Utils.SaveError("CLEAR TABLE = " + mTable + (where == null ? "" : " |  WHERE = " + where), e.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the count is zero, when no connection is obtained and when the query
        /// fails, so these cases look the same to callers. The where text follows the same rule as
        /// in ClearTable.
        /// </summary>
        public static int CountRowsInTable(String mTable, String where = null)
        {
            try
            {
                int result = 0;

                SQLiteConnection connect = SQLiteDB.newInstanse();
                if (connect != null)
                {
                    SQLiteCommand cmd    = connect.CreateCommand();
                    cmd.CommandText      = " SELECT COUNT(*) FROM " + mTable + (where == null ? "" : where);
                    // ExecuteScalar yields the COUNT(*) value as an object, and Convert.ToInt32
                    // turns it into an int.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    SQLiteDB.CloseConnection();
                }
                return result;
            }
            catch (Exception e)
            {
                Utils.SaveError("COUNT ROW IN TABLE", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns null when the barcode is absent, when its row has no matching product, or on
        /// error. Otherwise it returns an Art filled with the price and the barcode's measure and
        /// quantity.
        /// </summary>
        public static Art GetArtOnBarcode(String barcode)
        {
            try
            {
                Art result = null;

                SQLiteConnection connect = SQLiteDB.newInstanse();
                if (connect != null)
                {
                    SQLiteCommand cmd = connect.CreateCommand();

                    // The query starts from barcodes and LEFT JOINs Arts through ArtOutID = OutID.
                    // A barcode with no product therefore still returns a row, whose ArtID falls
                    // back to -1. The IFNULL defaults keep the GetString and GetValue calls below
                    // from meeting NULLs.
                    cmd.CommandText = @" SELECT IFNULL(a.ID, -1) as ArtID, 
        IFNULL(a.Name, 'Неизвестный товар') as ArtName, 
        IFNULL(a.Price, 0) as ArtPrice, 
        IFNULL(b.Measure, '') as BarcodeMeasure, 
        IFNULL(b.Qty, 0) as BarcodeQty 
 FROM barcodes as b 
 LEFT JOIN Arts as a ON a.OutID = b.ArtOutID 
 WHERE b.Barcode = @barcode";
                    // A null barcode is sent as an empty string.
                    cmd.Parameters.AddWithValue("@barcode", barcode ?? "");

                    SQLiteDataReader reader = cmd.ExecuteReader();

                    // Each row replaces the previous result, so when one barcode has several rows
                    // the last one is returned. A row with ArtID -1 ends the loop and yields null.
                    while (reader.Read())
                    {
                        result = new Art();
                        result.ID = reader.GetInt32(reader.GetOrdinal("ArtID"));
                        if (result.ID == -1)
                        {
                            result = null;
                            break;
                        }
                        result.Name = reader.GetString(reader.GetOrdinal("ArtName"));
                        result.Price = Convert.ToDouble(reader.GetValue(reader.GetOrdinal("ArtPrice")));
                        result.Barcode = new Barcode();
                        result.Barcode.Measure = reader.GetString(reader.GetOrdinal("BarcodeMeasure"));
                        result.Barcode.Qty = Convert.ToDouble(reader.GetValue(reader.GetOrdinal("BarcodeQty")));
                        // The barcode text comes from the argument, not from the database row.
                        result.Barcode.ArtBarcode = barcode;
                    }
                    reader.Close();
                    SQLiteDB.CloseConnection();
                }
                return result;
            }
            catch (Exception e)
            {
                Utils.SaveError("GET ART ON BARCODE", e.Message);
                return null;
            }
        }
        #region SYNCHRONIZE 1C TO SQLITE

        /// <summary>
        /// The caller owns mConnection: it is neither opened nor closed here, so several inserts
        /// can share one connection. A null OutID or Name is stored as an empty string.
        /// </summary>
        public static void InsertArt(SQLiteConnection mConnection, Art mArt)
        {
            try
            {
                if (mConnection != null)
                {
                    SQLiteCommand cmdInsert = mConnection.CreateCommand();

                    cmdInsert.CommandText = @"INSERT INTO Arts (OutID, Name, Price) VALUES ( @outID, @name, @price) ";
                    cmdInsert.Parameters.AddWithValue("@outID", mArt.OutID ?? "");
                    cmdInsert.Parameters.AddWithValue("@name", mArt.Name ?? "");
                    cmdInsert.Parameters.AddWithValue("@price", mArt.Price);

                    cmdInsert.ExecuteNonQuery();
                }
            }
            catch(Exception e)
            {
                Utils.SaveError("INSERT ART", e.Message);
            }
        }

        /// <summary>
        /// Acts as an upsert keyed on OutID: when the UPDATE touches no row, InsertArt adds the
        /// product on the same connection. Any error inside InsertArt is logged there and does not
        /// reach this catch.
        /// </summary>
        public static void UpdateArt(SQLiteConnection mConnection, Art mArt)
        {
            try
            {
                if (mConnection != null)
                {
                    SQLiteCommand cmdUpdate = mConnection.CreateCommand();
                    
                    cmdUpdate.CommandText = @"UPDATE Arts 
 SET 
 Name = @name, 
 Price = @price  WHERE OutID = @outID ";
                    cmdUpdate.Parameters.AddWithValue("@name", mArt.Name ?? "");
                    cmdUpdate.Parameters.AddWithValue("@price", mArt.Price);
                    cmdUpdate.Parameters.AddWithValue("@outID", mArt.OutID ?? "");

                    int result = cmdUpdate.ExecuteNonQuery();

                    if (result == 0) InsertArt(mConnection, mArt);
                }
            }
            catch(Exception e)
            {
                Utils.SaveError("UPDATE ART ERR", e.Message);
            }
        }

        /// <summary>
        /// Follows the InsertArt pattern for the Barcodes table. ArtOutID links the barcode to a
        /// product's OutID, which is the column GetArtOnBarcode joins on.
        /// </summary>
        public static void InsertBarcode(SQLiteConnection mConnection, Barcode mBarcode)
        {
            try
            {
                if (mConnection != null)
                {
                    SQLiteCommand cmdInsert = mConnection.CreateCommand();

                    cmdInsert.CommandText = @"INSERT INTO Barcodes (Barcode, Measure, Qty, ArtOutID) VALUES ( @barcode, @measure, @qty, @artOutID) ";
                    cmdInsert.Parameters.AddWithValue("@barcode", mBarcode.ArtBarcode ?? "");
                    cmdInsert.Parameters.AddWithValue("@measure", mBarcode.Measure ?? "");
                    cmdInsert.Parameters.AddWithValue("@qty", mBarcode.Qty);
                    cmdInsert.Parameters.AddWithValue("@artOutID", mBarcode.ArtOutID ?? "");

                    cmdInsert.ExecuteNonQuery();
                }
            }
            catch(Exception e)
            {
                Utils.SaveError("INSERT BC ERR", e.Message);
            }
        }

        /// <summary>
        /// Acts as an upsert keyed on the barcode text: when no row is updated, the same Barcode is
        /// handed to InsertBarcode.
        /// </summary>
        public static void UpdateBarcode(SQLiteConnection mConnection, Barcode mBarcode)
        {
            try
            {
                if (mConnection != null)
                {
                    SQLiteCommand cmdUpdate = mConnection.CreateCommand();

                    cmdUpdate.CommandText = @"UPDATE Barcodes 
 SET 
 ArtOutID = @artOutID, 
 Measure = @measure, 
 Qty = @qty WHERE Barcode = @barcode";
                    cmdUpdate.Parameters.AddWithValue("@artOutID", mBarcode.ArtOutID ?? "");
                    cmdUpdate.Parameters.AddWithValue("@measure", mBarcode.Measure ?? "");
                    cmdUpdate.Parameters.AddWithValue("@qty", mBarcode.Qty);
                    cmdUpdate.Parameters.AddWithValue("@barcode", mBarcode.ArtBarcode ?? "");

                    int result = cmdUpdate.ExecuteNonQuery();

                    if (result == 0) InsertBarcode(mConnection, mBarcode);
                }
            }
            catch(Exception e)
            {
                Utils.SaveError("UPDATE BC ERROR ", e.Message);
            }
        }


        #endregion
    }
}
