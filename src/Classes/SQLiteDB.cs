/*
 * Manages one lazily opened SQLite connection to base.db3 in the working directory, shared by
 * callers through newInstanse until CloseConnection drops it, and builds the Arts and Barcodes
 * tables on first run.
 */
using System;
using System.Data.SQLite;

namespace NewLandPriceChecker.Classes
{
    public class SQLiteDB
    {
        //Путь к базе
        public static string DB_NAME = String.Concat(Environment.CurrentDirectory, "\\base.db3");

        //Текущее соединение
        private static SQLiteConnection CurrentConnection;

        //Получения экземпляра соединения
        public static SQLiteConnection newInstanse()
        {
            // If opening failed, GetConnection logged it and returned null, so null is returned
            // and the next call tries again.
            if (CurrentConnection == null)
            {
                CurrentConnection = GetConnection();
            }
            return CurrentConnection;
        }

        //Создание соединения
        private static SQLiteConnection GetConnection()
        {
            try
            {
                // synchronous=off skips waiting for the disk to confirm each write.
                SQLiteConnection conn = new SQLiteConnection("Data Source=" + DB_NAME + ";synchronous=off;count_changes=false");
                conn.Open();
                return conn;
            }
            catch (Exception ex) { Utils.SaveError("Open DB Connection", ex.Message); return null; }
        }

        //Закрытия соединения
        public static void CloseConnection()
        {
            try
            {
                if (CurrentConnection != null)
                {
                    // Clearing the reference makes the next newInstanse call open a new
                    // connection.
                    CurrentConnection.Cancel();
                    CurrentConnection = null;
                }
            }
            catch (Exception ex) { Utils.SaveError("Close DB Connection", ex.Message); }
        }


        public static void CreateDB()
        {
            try
            {
                // Uses its own connection rather than the cached one and closes it once both
                // tables exist.
                SQLiteConnection conn = SQLiteDB.GetConnection();
                if (conn != null)
                {
                    String strSQL = "CREATE TABLE Arts (\r\n" +
                        " ID\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,\r\n" +
                        " Name\tTEXT,\r\n" +
                        " OutID\tTEXT,\r\n" +
                        " Price\tREAL\r\n" +
                        " );";
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                    // Barcode is the primary key, so no two rows can share a barcode; Arts rows
                    // instead get an auto-incremented ID.
                    strSQL = "CREATE TABLE  Barcodes  (" +
                            "\r\n Barcode\tTEXT NOT NULL,\r\n" +
                            " Measure \tTEXT,\r\n" +
                            " Qty \tREAL,\r\n" +
                            " ArtOutID \tTEXT,\r\n" +
                            " PRIMARY KEY(Barcode)\r\n);";
                    cmd = conn.CreateCommand();
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    SQLiteDB.CloseConnection();
                }
            }
            catch (Exception ex) { Utils.SaveError("CREATE DB", ex.Message); }
        }
    }
}
