/*
 * Loads program settings from Settings.xml in the working directory into public static fields,
 * writing a default file first when none exists. The XmlNode of each setting is kept so that
 * WriteSetting can change its text in place and save the same document. ReadSetting must therefore
 * run before WriteSetting; until then xmlDoc is null and writing does nothing. ReadSetting also
 * creates the exchange and error folders.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;

namespace NewLandPriceChecker.Classes
{
    public static class Settings
    {
        private static string NameExchangeDir = "\\ExchangeDir";
        private static string NameErrorDir = "\\Errors";

        private static string XMLSettingPath = String.Concat(Environment.CurrentDirectory, "\\Settings.xml");
        private static string XML_TAG_Root = "Root";
        private static string XML_TAG_EXCHANGE_DIR = "ExchangeDir";
        private static string XML_TAG_SERVER_PORT = "Port";
        private static string XML_TAG_POLLING_INTERVAL = "PollingInverval";
        private static string XML_TAG_AUTOSTART = "Autostart";
        private static string XML_TAG_PRICE_SYMBOL = "PriceSymbol";

        private static XmlNode Node_Root;
        private static XmlNode Node_ExchangeDir;
        private static XmlNode Node_ServerPort;
        private static XmlNode Node_PollingInterval;
        private static XmlNode Node_Autostart;
        private static XmlNode Node_PriceSymbol;

        public static string ERROR_PATH = String.Concat(Environment.CurrentDirectory, NameErrorDir);
        //КОЛИЧЕСТВО СОХРАНЯЕМЫХ ЗАПИСЕЙ В ДЕМО РЕЖИМЕ
        public static int COUNT_IN_DEMO = 3;

        //ИЗ XML ФАЙЛА
        public static string EXCHANGE_DIR;
        public static int SERVER_PORT;
        public static int POLLING_INTERVAL;
        public static bool AUTOSTART;
        public static string PRICE_SYMBOL;

        private static XmlDocument xmlDoc;

        public static void ReadSetting()
        {
            ReadXMLSetting();
            // Relies on EXCHANGE_DIR having been read; the default file points it at an
            // ExchangeDir folder under the working directory.
            if (!Directory.Exists(EXCHANGE_DIR)) { Directory.CreateDirectory(EXCHANGE_DIR); }
            if (!Directory.Exists(ERROR_PATH)) { Directory.CreateDirectory(ERROR_PATH); }
        }

        public static void WriteSetting()
        {
            WriteXMLSetting();
        }

        private static void ReadXMLSetting()
        {
            xmlDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            if (!File.Exists(XMLSettingPath))
            {
                // CreateXMLFile fills and saves the new xmlDoc, and the Load below then replaces
                // its contents with the saved file.
                CreateXMLFile();
            }
            xmlDoc.Load(XMLSettingPath);
            XmlNodeList xmlNodeList = xmlDoc.ChildNodes;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                if (xmlNode.Name == XML_TAG_Root) Node_Root = xmlNode;
                // Called for every top-level node, including the XML declaration, whose empty
                // child list makes the call do nothing; only the Root element yields settings.
                readRootItems(xmlNode);
            }
        }

        private static void WriteXMLSetting()
        {
            if (xmlDoc != null)
            {
                // These three nodes must have been found when reading, and a file missing any of
                // them makes this assignment throw. Autostart and PriceSymbol are instead added to
                // Root when absent.
                Node_ExchangeDir.InnerText = EXCHANGE_DIR;
                Node_PollingInterval.InnerText = "" + POLLING_INTERVAL;
                Node_ServerPort.InnerText = "" + SERVER_PORT;
                if (Node_Autostart == null) Node_Autostart = CreateNode(XML_TAG_AUTOSTART);
                Node_Autostart.InnerText = "" + AUTOSTART;
                if (Node_PriceSymbol == null) Node_PriceSymbol = CreateNode(XML_TAG_PRICE_SYMBOL);
                Node_PriceSymbol.InnerText = (PRICE_SYMBOL == null) ? "" : PRICE_SYMBOL;

                xmlDoc.Save(XMLSettingPath);
            }
        }

        private static void readRootItems(XmlNode rootItem)
        {
            XmlNodeList xmlNodeList = rootItem.ChildNodes;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                try
                {
                    // Unknown tags are ignored. A value that fails to convert shows a message and
                    // leaves the field at its earlier value, which is 0 or false before the first
                    // read; an empty Autostart counts as false.
                    if (xmlNode.Name == XML_TAG_EXCHANGE_DIR) { Node_ExchangeDir = xmlNode; EXCHANGE_DIR = xmlNode.InnerText; }
                    else if (xmlNode.Name == XML_TAG_POLLING_INTERVAL) { Node_PollingInterval = xmlNode; POLLING_INTERVAL = Convert.ToInt32(xmlNode.InnerText); }
                    else if (xmlNode.Name == XML_TAG_SERVER_PORT) { Node_ServerPort = xmlNode; SERVER_PORT = Convert.ToInt32(xmlNode.InnerText); }
                    else if (xmlNode.Name == XML_TAG_AUTOSTART) { Node_Autostart = xmlNode; AUTOSTART = ((xmlNode.InnerText == "") ? false : Convert.ToBoolean(xmlNode.InnerText)); }
                    else if (xmlNode.Name == XML_TAG_PRICE_SYMBOL) { Node_PriceSymbol = xmlNode; PRICE_SYMBOL = xmlNode.InnerText; }
                }
                catch (Exception ex) { MessageBox.Show("Не удалось прочитать настройку " + xmlNode.Name + "\r\n" + ex.Message); }
            }
        }

        public static void CreateXMLFile()
        {
            // Needs xmlDoc already created, as ReadXMLSetting does; the defaults are port 9000, a
            // 60-second polling interval, autostart off and the price symbol руб.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            //создаем корневой узел
            Node_Root = xmlDoc.CreateElement(XML_TAG_Root);
            xmlDoc.AppendChild(Node_Root);

            Node_ExchangeDir = xmlDoc.CreateElement(XML_TAG_EXCHANGE_DIR);
            Node_ExchangeDir.InnerText = Environment.CurrentDirectory + NameExchangeDir;
            Node_Root.AppendChild(Node_ExchangeDir);

            Node_ServerPort = xmlDoc.CreateElement(XML_TAG_SERVER_PORT);
            Node_ServerPort.InnerText = "9000";
            Node_Root.AppendChild(Node_ServerPort);

            Node_PollingInterval = xmlDoc.CreateElement(XML_TAG_POLLING_INTERVAL);
            Node_PollingInterval.InnerText = "60";
            Node_Root.AppendChild(Node_PollingInterval);

            Node_Autostart = xmlDoc.CreateElement(XML_TAG_AUTOSTART);
            Node_Autostart.InnerText = "false";
            Node_Root.AppendChild(Node_Autostart);

            Node_PriceSymbol = xmlDoc.CreateElement(XML_TAG_PRICE_SYMBOL);
            Node_PriceSymbol.InnerText = "руб";
            Node_Root.AppendChild(Node_PriceSymbol);

            xmlDoc.Save(XMLSettingPath);
        }

        private static XmlNode CreateNode(String mName)
        {
            XmlNode node = xmlDoc.CreateElement(mName);
            // This placeholder text is overwritten by WriteXMLSetting right after the node is
            // created.
            node.InnerText = "false";
            Node_Root.AppendChild(node);
            return node;
        }
    }
}
