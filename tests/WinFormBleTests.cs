/*
 * xUnit tests that drive SolreNorDriver end to end against a device list they write themselves,
 * plus a frequency check of FilterBP. Each BLE test first rewrites the list and points BLE_DEVICES
 * at it. It then connects by scan or by address and checks the connect result, the selected
 * sensor, the decoded samples, the RR bytes, the battery and the DriverState.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WinFormBle;
using Xunit;

namespace Tests
{
    // One class, since SolreNorDriver is a singleton with static state: xunit runs these one at a time.
    public class WinFormBleTests
    {
        private const string SensorAddress = "c1:22:33:44:55:66";

        // An unnamed device, a device of another name, a sensor sending two ECG packets
        // (samples 1, -1, 256, -256, 32767, -32768, 0, 2, then 3 to 10), an RR packet and a gauge packet,
        // and a sensor whose name arrives in an update.
        private static void DevicesInRange()
        {
            // Each call writes a fresh temporary file, so no test depends on a list left by
            // another.
            string path = Path.GetTempFileName();
            // The unnamed and foreign-named devices come before the sensor, so a scan without an
            // address must pass over them. The last address is listed first unnamed, so its name
            // arrives only as an update.
            File.WriteAllLines(path, new[]
            {
                "# address;name;packets",
                "d4:11:22:33:44:55;;",
                "",
                "e7:aa:bb:cc:dd:ee;Kitchen Speaker;",
                SensorAddress + ";PUULSE_0001;810100FFFF000100FFFF7F008000000200 8103000400050006000700080009000A00 F020034B02 884D",
                "b0:22:33:44:55:77;;",
                "b0:22:33:44:55:77;PUULSE_0002;",
            });
            // The device list is read again on every scan and every open by id, so this takes
            // effect for the next call.
            Environment.SetEnvironmentVariable("BLE_DEVICES", path);
        }

        [Fact]
        public void ConnectsToTheSensorAndStreamsItsPackets()
        {
            DevicesInRange();
            int value = 0;

            SolreNorDriver.FindAndConnectDevice("", false, ref value);

            Assert.Equal(1, value);
            Assert.Equal(SensorAddress, SolreNorDriver.Instance().SelectedSensor.DeviceMac);
            // Packets are streamed after connecting, and the gauge packet comes last, so a battery
            // other than -1 means all have arrived; the loop waits at most 100 × 20 ms = 2 s.
            for (int i = 0; i < 100 && SolreNorDriver.GetBattery() == -1; i++)
            {
                Thread.Sleep(20);
            }
            // Each 2-byte little-endian sample becomes one float, in order across both ECG
            // packets.
            Assert.Equal(new float[] { 1, -1, 256, -256, 32767, -32768, 0, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, SolreNorDriver.GetValues());
            Assert.Equal(new byte[] { 0x20, 0x03, 0x4B, 0x02 }, SolreNorDriver.GetRRValues());
            Assert.Equal(77, SolreNorDriver.GetBattery());
            Assert.Equal(DriverState.DataStreaming, (DriverState)SolreNorDriver.GetDriverState());

            SolreNorDriver.DisconnectDevice();

            Assert.Equal(DriverState.Disconnected, (DriverState)SolreNorDriver.GetDriverState());
        }

        [Fact]
        public void ConnectsOnlyToTheGivenAddress()
        {
            DevicesInRange();
            int value = 0;

            SolreNorDriver.FindAndConnectDevice(SensorAddress, true, ref value);
            Assert.Equal(1, value);
            SolreNorDriver.DisconnectDevice();

            // This address gets its name only from the update, yet connecting by it still gives 1.
            SolreNorDriver.FindAndConnectDevice("b0:22:33:44:55:77", true, ref value);
            Assert.Equal(1, value);
            SolreNorDriver.DisconnectDevice();

            // Differs from the sensor's address only in the last digit; no device has it, so value
            // is reset from 1 to 0.
            SolreNorDriver.FindAndConnectDevice("c1:22:33:44:55:67", true, ref value);
            Assert.Equal(0, value);
            Assert.Equal(DriverState.NotFound, (DriverState)SolreNorDriver.GetDriverState());
        }

        [Fact]
        public async Task SensorStartWithAnUnknownIdFails()
        {
            DevicesInRange();

            // An id in the same form as the listed devices' ids, for an address that is not
            // listed.
            Assert.False(await SolreNorDriver.Instance().SensorStart("BluetoothLE#BluetoothLE00:00:00:00:00:00-c1:22:33:44:55:67", "PUULSE_0002"));
            Assert.Equal(DriverState.FailedToConnect, (DriverState)SolreNorDriver.GetDriverState());
        }

        [Fact]
        public void FilterBPPassesThePulseBand()
        {
            // At 300 Hz sampling, a constant must vanish, a 2 Hz sine must pass at about full
            // amplitude and a 50 Hz sine must stay below 2 %.
            Assert.InRange(Amplitude(i => 1.0), 0, 0.001);
            Assert.InRange(Amplitude(i => Math.Sin(2 * Math.PI * 2 * i / 300)), 0.9, 1.1);
            Assert.InRange(Amplitude(i => Math.Sin(2 * Math.PI * 50 * i / 300)), 0, 0.02);
        }

        // The largest output over the last second of 10 s of a signal sampled at 300 Hz.
        private static double Amplitude(Func<int, double> signal)
        {
            PulseSignalFilters filters = new PulseSignalFilters();
            double amplitude = 0;
            // 3000 samples are 10 s at 300 Hz; only the last 300 count, so the first 9 s of
            // settling are ignored.
            for (int i = 0; i < 3000; i++)
            {
                double output = filters.FilterBP(signal(i));
                if (i >= 2700)
                {
                    amplitude = Math.Max(amplitude, Math.Abs(output));
                }
            }
            return amplitude;
        }
    }
}
