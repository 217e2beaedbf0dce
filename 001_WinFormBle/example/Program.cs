/*
 * Console demo of the driver's static API. It connects a sensor, passing the address and a flag
 * that is true only when an address was given, and prints the connect result, the state and the
 * selected sensor. It then waits a second and prints each ECG sample beside its band-pass filtered
 * value, the RR bytes and the battery. Finally it disconnects and prints the state again.
 */
using System;
using System.Threading;
using WinFormBle;

namespace WinFormBleExample
{
    public class Program
    {
        // Usage: BLE_DEVICES=001_WinFormBle/example/devices.txt dotnet run --project 001_WinFormBle/example -- [address]
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "";
            int value = 0;

            SolreNorDriver.FindAndConnectDevice(address, args.Length > 0, ref value);
            Console.WriteLine("value: {0}", value);
            Console.WriteLine("state: {0}", (DriverState)SolreNorDriver.GetDriverState());
            SensorViewModel sensor = SolreNorDriver.Instance().SelectedSensor;
            if (sensor != null)
            {
                Console.WriteLine("sensor: {0} {1}", sensor.DeviceName, sensor.DeviceMac);
            }

            // Packets arrive on another thread after connecting; the pause gives the sensor a
            // second to stream before the values are read.
            Thread.Sleep(1000);
            // One filter instance is fed every sample in order, as the tests do.
            PulseSignalFilters filters = new PulseSignalFilters();
            foreach (float sample in SolreNorDriver.GetValues())
            {
                Console.WriteLine("sample: {0,6}  filtered: {1,10:F3}", sample, filters.FilterBP(sample));
            }
            Console.WriteLine("RR bytes: {0}", BitConverter.ToString(SolreNorDriver.GetRRValues().ToArray()));
            Console.WriteLine("battery: {0}", SolreNorDriver.GetBattery());

            SolreNorDriver.DisconnectDevice();
            Console.WriteLine("state: {0}", (DriverState)SolreNorDriver.GetDriverState());
        }
    }
}
