// Stand-in for the Windows Runtime's Windows.Devices.Bluetooth, together with the sensor: a
// BluetoothLEDevice is a device that DevicesInRange lists. It answers every GATT service and
// characteristic, connects on the first GATT call, and streams its packets once notifications are on
// and it receives the stream command.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly List<byte[]> packets;
        private GattCharacteristic notifyingCharacteristic;
        private CancellationTokenSource stream;

        private BluetoothLEDevice(DeviceInRange device)
        {
            packets = device.Packets;
        }

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>
        /// Null when no device in range has this id.
        /// </summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            DeviceInRange device = DevicesInRange.Read().Find(d => d.Id == deviceId);
            return Task.FromResult(device == null ? null : new BluetoothLEDevice(device));
        }

        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            if (ConnectionStatus != BluetoothConnectionStatus.Connected)
            {
                ConnectionStatus = BluetoothConnectionStatus.Connected;
                ConnectionStatusChanged?.Invoke(this, null);
            }
            return Task.FromResult(new GattDeviceServicesResult(new GattDeviceService(this, serviceUuid)));
        }

        public void Dispose()
        {
            SetNotifications(null, false);
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
        }

        internal void SetNotifications(GattCharacteristic characteristic, bool on)
        {
            lock (this)
            {
                StopStream();
                notifyingCharacteristic = on ? characteristic : null;
            }
        }

        /// <summary>
        /// A command whose first byte is 0x00 (set stream) starts the stream when its second byte is
        /// not 0 and stops it otherwise; other commands are ignored.
        /// </summary>
        internal void Receive(byte[] command)
        {
            lock (this)
            {
                if (command.Length == 0 || command[0] != 0x00)
                {
                    return;
                }
                StopStream();
                if (command.Length > 1 && command[1] != 0 && notifyingCharacteristic != null)
                {
                    CancellationTokenSource cancel = stream = new CancellationTokenSource();
                    GattCharacteristic target = notifyingCharacteristic;

                    Task.Run(async () =>
                    {
                        foreach (byte[] packet in packets)
                        {
                            await Task.Delay(10);
                            if (cancel.IsCancellationRequested)
                            {
                                return;
                            }
                            target.RaiseValueChanged(packet);
                        }
                    });
                }
            }
        }

        private void StopStream()
        {
            if (stream != null)
            {
                stream.Cancel();
                stream = null;
            }
        }
    }
}
