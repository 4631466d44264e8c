/*
 * Keeps the registered scanner devices in a static list and runs the program's startup and
 * background work. Initialization reads settings, loads the license, restores the encrypted device
 * list, starts a polling timer and creates the database file when it is missing. A timer tick
 * starts a separate thread that imports files from the exchange folder, unless the shared busy
 * flag shows an import is still running. Server looks devices up here by sender IP.
 */
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace NewLandPriceChecker.Classes
{
    public static class Core
    {
        public enum DeviceOS
        {
            Android,
            Linux
        }

        public static List<Device> Devices = new List<Device>();
        private static string DeviceFilePath = String.Concat(Environment.CurrentDirectory, "\\devices.pcs");
        private static bool checkTimesIsBusy = false;

        /// <summary>
        /// Order matters: settings supply the polling interval and exchange folder the timer needs,
        /// and the license must be loaded before InitDevices compares the device count with the
        /// allowed count.
        /// </summary>
        public static void Initialization()
        {
            Settings.ReadSetting();
            License.Initialization();
            InitDevices();
            StartListenFolders();

            if (!File.Exists(SQLiteDB.DB_NAME))
            {
                SQLiteDB.CreateDB();
            }
        }

        public static void Destroy()
        {
            StopListenFolders();
        }


        /// <summary>
        /// The setter ignores its value; the count always reflects the Devices list.
        /// </summary>
        public static int COUNT_DEVICE_IN_USING { get {return Devices.Count; } set { } }

        /// <summary>
        /// With a license for 1 device and 2 saved entries, the whole list is discarded and the
        /// file deleted rather than keeping the first entry.
        /// </summary>
        public static void InitDevices()
        {
            List<Device> list = GetSavedDevices();
            if (list == null) { Devices.Clear(); return; }
            if (list.Count > License.COUNT_ALLOWED_DEVICE)
            {
                Devices.Clear();
                File.Delete(DeviceFilePath);
                System.Windows.Forms.MessageBox.Show("Превышено количество допустимых устройств!");
                return;
            }
            Devices = list;
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable. A file that fails to decrypt yields
        /// null text, which makes the parser throw on Split and return null as well.
        /// </summary>
        public static List<Device> GetSavedDevices()
        {
            try
            {
                if (!File.Exists(DeviceFilePath)) { return null; }
                StreamReader DeviceFile = new StreamReader(DeviceFilePath);
                string mText = DeviceFile.ReadToEnd();
                DeviceFile.Close();
                string strOpen = License.DecryptText(mText);
                return ParseTextForDevices(strOpen);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Не удалось прочитать список устройств\r\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each line is Name;IP with an optional third OS field that defaults to Linux; lines with
        /// fewer than two fields are skipped.
        /// </summary>
        private static List<Device> ParseTextForDevices(string mText)
        {
            try
            {
                List<Device> list = new List<Device>();
                string[] arrStr = mText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string strDevice in arrStr)
                {
                    string[] arrDevice = strDevice.Split(';');
                    if (arrDevice.Length >= 2) {
                        string Name = arrDevice[0];
                        string IP = arrDevice[1];
                        string OS = "Linux";
                        if (arrDevice.Length >= 3) OS = arrDevice[2];
                        list.Add(new Device(Name, IP, OS));
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Не удалось получить список устройств\r\n" + ex.Message);
                return null;
            }
        }

        public static void SaveDevices()
        {
            try
            {
                // Writes the same Name;IP;OS layout the parser reads, joining entries with CRLF
                // and leaving no trailing line break; the whole text is encrypted before writing.
                string strToSave = "";
                for (int i = 0; i < Devices.Count; i++)
                {
                    Device device = Devices[i];
                    strToSave += device.Name + ";" + device.IP + ";" + device.OS;
                    if ((i + 1) != Devices.Count) strToSave += "\r\n";
                }
                StreamWriter CleintFile = new StreamWriter(DeviceFilePath, false);
                CleintFile.Write(License.EncryptText(strToSave));
                CleintFile.Close();
            }
            catch (Exception) { System.Windows.Forms.MessageBox.Show("Не удалось сохранить устройства"); }
        }


        /// <summary>
        /// Linear search by exact string match on the address; returns the first match or null.
        /// </summary>
        public static Device getDeviceByIP(string ip)
        {
            try
            {
                foreach (Device device in Devices)
                {
                    if (device.IP == ip) return device;
                }
                return null;
            }
            catch (Exception) { return null; }
        }


        public static void StartListenFolders()
        {
            // The first tick comes after one second, then every POLLING_INTERVAL seconds (60 gives
            // 60000 ms); a zero or negative interval falls back to a 120 ms period. The static
            // field keeps the timer referenced.
            mCheckFolderTimer = new Timer(TimerTick, null, 1000, ((Settings.POLLING_INTERVAL > 0) ? (Settings.POLLING_INTERVAL * 1000) : 120));
        }

        public static void StopListenFolders()
        {
            if (mCheckFolderTimer != null) mCheckFolderTimer.Dispose();
        }
        private static Timer mCheckFolderTimer;

        /// <summary>
        /// Runs on a thread-pool thread; while an import is still running the tick returns without
        /// doing anything.
        /// </summary>
        public static void TimerTick(object stateInfo)
        {
            if (checkTimesIsBusy) { return; }
            checkTimesIsBusy = true;
            Thread checkThread = new Thread(new ThreadStart(CheckFolders));
            checkThread.Start();
        }

        private static void CheckFolders()
        {
            try
            {
                // TimerTick sets the flag before starting this thread. It is cleared on both the
                // success and the exception path; otherwise no later tick would ever load files.
                if (LoadData.ExchangeFolderHasFiles()) { LoadData.LoadFiles(); }
                checkTimesIsBusy = false;
            }
            catch (Exception ex) { checkTimesIsBusy = false; Utils.SaveError("TIMER ERROR", ex.Message); }
        }
    }
}
