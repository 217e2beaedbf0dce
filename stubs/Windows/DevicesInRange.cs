// Stand-in for the radio: the BLE devices in range, read from the text file that the environment
// variable BLE_DEVICES names (none in range without it). One device a line, "address;name;packets":
// the address (such as c1:22:33:44:55:66), a name that may be empty, and the notifications the device
// sends once it is told to stream, each packet in hex, packets separated by spaces. A later line for
// the same address gives the name the radio hears next; its packets are unused. Blank lines and lines
// starting with # are skipped.
using System;
using System.Collections.Generic;
using System.IO;

namespace Windows.Devices
{
    internal class DeviceInRange
    {
        public string Address;
        public string Name;
        public List<byte[]> Packets = new List<byte[]>();

        public string Id
        {
            get { return "BluetoothLE#BluetoothLE00:00:00:00:00:00-" + Address; }
        }
    }

    internal static class DevicesInRange
    {
        public static List<DeviceInRange> Read()
        {
            List<DeviceInRange> devices = new List<DeviceInRange>();
            string path = Environment.GetEnvironmentVariable("BLE_DEVICES");

            if (string.IsNullOrEmpty(path))
            {
                return devices;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                string[] fields = line.Split(new[] { ';' }, 3);
                DeviceInRange device = new DeviceInRange { Address = fields[0].Trim(), Name = fields.Length > 1 ? fields[1].Trim() : "" };

                if (fields.Length > 2)
                {
                    foreach (string hex in fields[2].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        byte[] packet = new byte[hex.Length / 2];
                        for (int i = 0; i < packet.Length; i++)
                        {
                            packet[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                        }
                        device.Packets.Add(packet);
                    }
                }
                devices.Add(device);
            }

            return devices;
        }
    }
}
