// Stand-in for Zebra.Sdk.Comm (Zebra Link-OS SDK): the printer connection. The device has no radio, so
// a Bluetooth connection appends each job's bytes to <device storage>/<MAC address>.txt, where a person
// or a test reads the CPCL/ZPL text the printer would have received.
using System;
using System.IO;

namespace Zebra.Sdk.Comm
{
    public interface Connection
    {
        bool Connected { get; }
        void Open();
        void Close();
        void Write(byte[] data);
    }

    public class BluetoothConnection : Connection
    {
        readonly string macAddress;

        public BluetoothConnection(string macAddress)
        {
            this.macAddress = macAddress;
        }

        /// <summary>The device's shared storage: "storage" in the app data folder.</summary>
        public static string StorageFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "storage");

        public string PrinterFile => Path.Combine(StorageFolder, macAddress + ".txt");

        public bool Connected { get; private set; }

        /// <summary>Opening an open connection leaves it open. No printer address, no printer.</summary>
        public void Open()
        {
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                throw new IOException("Could not connect to device: no printer address");
            }
            Directory.CreateDirectory(StorageFolder);
            Connected = true;
        }

        public void Close()
        {
            Connected = false;
        }

        public void Write(byte[] data)
        {
            if (!Connected)
            {
                throw new IOException("The connection is not open");
            }
            using (var file = new FileStream(PrinterFile, FileMode.Append, FileAccess.Write))
            {
                file.Write(data, 0, data.Length);
            }
        }
    }
}
