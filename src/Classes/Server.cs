/*
 * Answers price lookups from scanner devices over UDP. StartServer binds the configured port and
 * runs a listener thread that blocks on Receive, ignores datagrams from IPs not in Core.Devices,
 * looks up the received barcode and sends back the article's name and price. Replies go to the
 * sender's address on port 9000 from a fresh socket. Linux devices get a control-code screen
 * template and Android devices get plain semicolon text.
 */
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NewLandPriceChecker.Classes
{
    public static class Server
    {
        public static bool ServerIsStarted = false;
        private static Thread mServerThrd;
        private static UdpClient mUdpClient;

        private static string TAG_ART_NAME = "<ART_NAME>";
        private static string TAG_ART_PRICE = "<PRICE>";
        private static int DATA_TEMPLATE_COUNT_LINES = 4;
        private static int DATA_TEMPLATE_COUNT_SYMBOLS_IN_LINE = 24;
        private static string DATA_TEMPLATE_WITH_ART = "\u001BC0" + "\x1b%" + "\u001BB3" + TAG_ART_NAME + "\u001BB7" + "\x1b.8" + TAG_ART_PRICE + "\x03";
        private static string DATA_TEMPLATE_WITHOUT_ART = "\u001BC0" + "\x1b%" + "\u001BB4" + "\x1b." + "4" + "Товар не найден" + "\x03";

        public static void StartServer()
        {
            try
            {
                // Binding fails if the port is in use; the catch then leaves ServerIsStarted false
                // and no thread is started.
                mUdpClient = new UdpClient(Settings.SERVER_PORT);
                mUdpClient.Client.SendTimeout = 20000;
                mServerThrd = new Thread(InitBarcodeListener);
                mServerThrd.Start();
                ServerIsStarted = true;
            }
            catch (Exception ex) { ServerIsStarted = false; Utils.SaveError("START SERVER", ex.Message); }
        }

        public static void StopServer()
        {
            try
            {
                if (mServerThrd != null)
                {
                    mServerThrd.Abort();
                    mServerThrd = null;
                    mUdpClient.Close();
                    mUdpClient = null;
                }
                ServerIsStarted = false;
            }
            catch (Exception ex) { Utils.SaveError("STOP SERVER", ex.Message); }
        }

        private static void InitBarcodeListener()
        {
            try
            {
                IPEndPoint RemoteIPEndPoint = null;
                while (true)
                {
                    try
                    {
                        // Checked before each wait, so an unlicensed database holding more than
                        // COUNT_IN_DEMO barcodes is emptied before the next lookup.
                        if (License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE && SQLQuery.CountRowsInTable("Barcodes") > Settings.COUNT_IN_DEMO)
                        {
                            SQLQuery.ClearTable("Arts");
                            SQLQuery.ClearTable("Barcodes");
                        }
                        //Ожидание bc от тсд
                        byte[] receiveBytes = mUdpClient.Receive(ref RemoteIPEndPoint);

                        Device mDevice = Core.getDeviceByIP(RemoteIPEndPoint.Address.ToString());
                        if (mDevice == null) continue;
                        // The datagram is decoded as UTF-8 and stripped of unprintable characters
                        // before the lookup; an exception on one packet is logged and the loop
                        // continues.
                        String barcodeReceived = Utils.RemoveUnprintableSymbols(Encoding.UTF8.GetString(receiveBytes));
                        Art mArt = SQLQuery.GetArtOnBarcode(barcodeReceived);
                        SendMessageToDevice(mDevice, mArt, RemoteIPEndPoint);
                    }
                    catch (Exception ex) { Utils.SaveError("WORK WITH BC IN LISTENER ERROR", ex.Message); }
                }
            }
            catch (Exception ex) { ServerIsStarted = false; Utils.SaveError("WORK LISTENER", ex.Message); }
        }

        private static void SendMessageToDevice(Device mDevice, Art mArt, IPEndPoint RemoteIPEndPoint)
        {
            try
            {
                string ArtName = "";
                string ArtPrice = "";
                string SendData = "";

                if (mArt != null)
                {
                    // Unlicensed replies carry a demo prefix on the name and a demo suffix in
                    // place of PRICE_SYMBOL.
                    if (License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE)
                    {
                        ArtName = "ДЕМО: " + mArt.Name;
                        ArtPrice = mArt.Price.ToString("0.00") + ((License.CURRENT_LICENCE == Utils.TYPE_LIC.NONE) ? "демо" : Settings.PRICE_SYMBOL);
                    }
                    else
                    {
                        ArtName = mArt.Name;
                        // "0.00" always gives two decimals with the current culture's separator,
                        // so 5 becomes 5,00 or 5.00.
                        ArtPrice = mArt.Price.ToString("0.00") + Settings.PRICE_SYMBOL;
                    }
                    if (mDevice.OS == Core.DeviceOS.Linux) SendData = getDataForLinux(ArtName, ArtPrice);
                    else if (mDevice.OS == Core.DeviceOS.Android) SendData = getDataForAndroid(ArtName, ArtPrice);
                }
                else
                {
                    if (mDevice.OS == Core.DeviceOS.Linux) SendData = DATA_TEMPLATE_WITHOUT_ART;
                    else if (mDevice.OS == Core.DeviceOS.Android) SendData = "NOT_FOUND";
                }

                // The reply port is fixed at 9000, independent of SERVER_PORT and of the sender's
                // source port.
                IPEndPoint DeviceEndPoint = new IPEndPoint(RemoteIPEndPoint.Address, 9000);
                byte[] sendBytes = Encoding.UTF8.GetBytes(SendData);
                UdpClient mUdpClient = new UdpClient();
                mUdpClient.Send(sendBytes, sendBytes.Length, DeviceEndPoint);
                mUdpClient.Close();
            }
            catch (Exception ex) { Utils.SaveError("SEND INFO TO DEVICE", ex.Message); }
        }

        public static string getDataForLinux(String artName, string artPrice)
        {
            String dataTemplate =  DATA_TEMPLATE_WITH_ART;
            string newArtName = "";
            int next = 0;
            // Names over 24 characters are cut into at most four 24-character lines separated by
            // CR, and anything past 96 characters is dropped. A 50-character name gives characters
            // 0-23, 24-47 and 48-49, each followed by CR because only the fourth line omits it;
            // the fourth pass finds a negative count and stops. A name of exactly 24 characters is
            // left whole.
            if (artName.Length > DATA_TEMPLATE_COUNT_SYMBOLS_IN_LINE)
            {
                for (int i = 0; i < DATA_TEMPLATE_COUNT_LINES; i++)
                {
                    int count = DATA_TEMPLATE_COUNT_SYMBOLS_IN_LINE;
                    if (artName.Length < next + DATA_TEMPLATE_COUNT_SYMBOLS_IN_LINE) { count = artName.Length - next; }
                    if (count <= 0) break;
                    newArtName += artName.Substring(next, count) + (((i + 1) != DATA_TEMPLATE_COUNT_LINES) ? "\r" : "");
                    next += DATA_TEMPLATE_COUNT_SYMBOLS_IN_LINE;
                }
            }
            else newArtName = artName;

            dataTemplate = dataTemplate.Replace(TAG_ART_NAME, newArtName);
            dataTemplate = dataTemplate.Replace(TAG_ART_PRICE, artPrice);
            return dataTemplate;
        }

        /// <summary>
        /// Android replies are the name and price joined by one semicolon, with no control codes.
        /// </summary>
        public static string getDataForAndroid(String artName, string artPrice)
        {
            return artName + ";" + artPrice;
        }
    }
}
