using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NewLandPriceChecker.Classes;
using Xunit;

// The program keeps its state in static classes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewLandPriceChecker.Tests
{
    /// <summary>
    /// One working directory for the whole run: Core, License, Settings and SQLiteDB fix their
    /// file paths from it when their types are first used. Each test class calls Enter in its
    /// constructor, before any method that names those types is compiled.
    /// </summary>
    internal static class Workspace
    {
        public static string Dir;
        public static string ErrorDir;

        public static void Enter()
        {
            if (Dir != null) return;
            Dir = Path.Combine(Path.GetTempPath(), "nlpc-" + Guid.NewGuid().ToString("N"));
            ErrorDir = Path.Combine(Dir, "Errors");
            Directory.CreateDirectory(ErrorDir);
            Environment.CurrentDirectory = Dir;
        }

        /// <summary>A new base file with the tables that the program makes.</summary>
        public static void NewBase()
        {
            SQLiteDB.DB_NAME = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".db3");
            SQLiteDB.CreateDB();
        }

        public static void ClearErrorLogs()
        {
            foreach (string log in Directory.GetFiles(ErrorDir)) File.Delete(log);
        }

        public static string ErrorLogs()
        {
            StringBuilder all = new StringBuilder();
            foreach (string file in Directory.GetFiles(ErrorDir)) all.Append(File.ReadAllText(file));
            return all.ToString();
        }
    }

    /// <summary>
    /// A terminal on this machine: it listens on 127.0.0.1:9000, where the server answers.
    /// </summary>
    internal sealed class Terminal : IDisposable
    {
        public const int ServerPort = 9321;
        private readonly UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9000));

        /// <summary>Sends a scanned barcode; null when no reply comes within the wait.</summary>
        public string Scan(string barcode, int waitMs = 5000)
        {
            byte[] data = Encoding.UTF8.GetBytes(barcode + "\r\n");
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, ServerPort));
            client.Client.ReceiveTimeout = waitMs;
            try
            {
                IPEndPoint from = null;
                return Encoding.UTF8.GetString(client.Receive(ref from));
            }
            catch (SocketException) { return null; }
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
