/*
 * Helper routines shared by the program: converting a string to bytes one char per byte, appending
 * error records to timestamped log files, stripping line breaks from scanned barcodes and finding
 * a local IPv4 address. SaveError receives the exceptions caught elsewhere, such as in SQLQuery.
 */
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Data.SQLite;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace NewLandPriceChecker.Classes
{
    public static class Utils
    {
        public enum TYPE_LIC { NONE, ONLINE }

        /// <summary>
        /// Each char is converted on its own, so 'A' gives 65. Convert.ToByte throws
        /// OverflowException for any char above 255, and a null value throws at ToCharArray.
        /// </summary>
        public static byte[] StringToByteArray(String value)
        {
            char[] charArray = value.ToCharArray();
            byte[] result = new byte[charArray.Length];

            for (int i = 0; i < charArray.Length; i++)
            {
                result[i] = Convert.ToByte(charArray[i]);
            }

            return result;
        }


        public static void SaveError(String func, String description)
        {
            try
            {
                // The name has one-second resolution, so errors in the same second are appended
                // to one file, each record ending with a line break.
                StreamWriter log = new StreamWriter(Settings.ERROR_PATH + @"\" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + ".log", true);
                // A blank line separates the function label from the description.
                log.WriteLine(func + "\r\n\r\n" + description);
                log.Close();
            }
            catch (Exception e)
            {
                // A failure to write the log is only printed to the console, so SaveError does not
                // throw to its caller.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Only carriage returns and line feeds are removed, so "123\r\n" becomes "123". Null is
        /// passed through.
        /// </summary>
        public static String RemoveUnprintableSymbols(String barcode)
        {
            if (barcode == null) return null;

            return barcode.Replace("\r", "").Replace("\n", "");
        }

        public static String GetLocalIPAddress()
        {
            try
            {
                String hostIp = "?";
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                // Each IPv4 address overwrites the previous one, so the last one in the host's
                // list is returned, or "?" when there is none.
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        hostIp = ip.ToString();
                    }
                }

                return hostIp;
            }
            catch (Exception)
            {
                // On a lookup error, a fixed message string is returned in place of an address.
                return "Ошибка получения IP";
            }
        }
    }
}
