/*
 * Decides whether the program runs licensed and how many devices it may serve, and provides the
 * text encryption also used for the device file. Initialization reads the processor ID through
 * WMI, then decrypts the license file and expects exactly two fields, an ID and a device count.
 * Only when that ID matches the machine's does the state become ONLINE with that count; every
 * failure leaves NONE with a reason in LICENCE_MSG. Encrypted text is Rijndael output stored as
 * Base64.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace NewLandPriceChecker.Classes
{
    internal class License
    {
        private static byte[] CRYPT_KEY = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                        0x00};

        private static byte[] CRYPT_IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
        /// <summary>
        /// Stays at 1 unless a matching license supplies a count, and also when that count fails to
        /// parse.
        /// </summary>
        public static int COUNT_ALLOWED_DEVICE = 1;
        public static Utils.TYPE_LIC CURRENT_LICENCE = Utils.TYPE_LIC.NONE;
        public static string ID;
        public static string LICENCE_MSG = "Нет лицензии на ПО!";

        /// <summary>
        /// ID must be set first, because GetLicense compares the license's ID field with it.
        /// </summary>
        public static void Initialization()
        {
            ID = GetID();
            GetLicense();
        }

        /// <summary>
        /// If the query returns several processors, the loop keeps the ID of the last one; with
        /// none it returns null.
        /// </summary>
        public static string GetID()
        {
            try
            {
                string strCPU = null;
                SelectQuery mSQuery = new SelectQuery("Win32_processor");
                ManagementObjectSearcher mManSearcher = new ManagementObjectSearcher(mSQuery);
                foreach (ManagementObject mObj in mManSearcher.Get())
                {
                    strCPU = mObj["ProcessorID"].ToString();
                }
                return strCPU;
            }
            catch (Exception ex) { MessageBox.Show("Не удалось получить ID\r\n" + ex.Message); return null; }
        }

        /// <summary>
        /// A decryption failure makes GetLicText return null, so Split throws and the catch reports
        /// a read error instead of a length error.
        /// </summary>
        private static void GetLicense()
        {
            try
            {
                if (File.Exists(LicenseFilePath))
                {
                    string strLic = GetLicText();
                    string[] arr = strLic.Split(';');
                    if (arr.Length != 2) { SetNoneLicense("Некорректная длина лицензии"); return; }
                    string LicID = arr[0];
                    string LicCountDevices = arr[1];
                    if (LicID == ID)
                    {
                        COUNT_ALLOWED_DEVICE = Convert.ToInt32(LicCountDevices);
                        SetOnlineLic();
                    }
                    else SetNoneLicense("ID лицении и устройства не совпадают!");
                }
                else SetNoneLicense("Файл лицензии не найден");
            }
            catch (Exception) { SetNoneLicense("Ошибка чтения лицензии!"); }
        }

        private static string GetLicText()
        {
            try
            {
                StreamReader LicFile = new StreamReader(LicenseFilePath);
                string mText = LicFile.ReadToEnd();
                LicFile.Close();
                return DecryptText(mText);
            }
            catch (Exception) { return null; }
        }

        private static void SetOnlineLic()
        {
            CURRENT_LICENCE = Utils.TYPE_LIC.ONLINE;
            LICENCE_MSG = "Лицензия ONLINE";
        }

        /// <summary>
        /// A null message falls back to the default no-license text.
        /// </summary>
        private static void SetNoneLicense(String mText)
        {
            CURRENT_LICENCE = Utils.TYPE_LIC.NONE;
            if (mText != null) { LICENCE_MSG = mText; return; }
            LICENCE_MSG = "Нет лицензии на ПО";
        }


        /// <summary>
        /// Returns Base64 text, or null if encryption throws; DecryptText reverses it and likewise
        /// returns null on bad Base64 or a failed decryption.
        /// </summary>
        public static string EncryptText(string mTextDoEncrypt)
        {
            try
            {
                byte[] encrypted = EncryptStringToBytes(mTextDoEncrypt, CRYPT_KEY, CRYPT_IV);
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception) { return null; }
        }

        public static string DecryptText(string mTextDecryptBase64)
        {
            try
            {
                byte[] cipherText = Convert.FromBase64String(mTextDecryptBase64);
                return DecryptStringFromBytes(cipherText, CRYPT_KEY, CRYPT_IV);
            }
            catch (Exception) { return null; }
        }

        private static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            byte[] encrypted;

            // A 32-byte key and a 16-byte IV give Rijndael with a 256-bit key and the default
            // 128-bit block, in the default CBC mode with PKCS7 padding.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the writer is disposed: disposing it closes the
                        // CryptoStream, which writes the final padded block; reading earlier would
                        // lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        private static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            string plaintext = null;

            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // A wrong key or corrupted input throws here while the padding is
                            // removed, which DecryptText turns into null.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Resolved against the working directory when the type initializes, like the other data
        /// file paths.
        /// </summary>
        private static string LicenseFilePath = String.Concat(Environment.CurrentDirectory, "\\pricechecker.lic");
    }
}
