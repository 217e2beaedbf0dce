// Stand-in for the Windows Runtime's Windows.Devices.Bluetooth.GenericAttributeProfile: services and
// characteristics of a stand-in BluetoothLEDevice, which keeps no GATT table and answers every UUID.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// In this stub only Success exists and the Status properties are never set, so every result
    /// and write succeeds; the Windows enum also has failure values such as Unreachable.
    /// </summary>
    public enum GattCommunicationStatus
    {
        Success
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify
    }

    /// <summary>
    /// In this stub any UUID yields one service, and GetCharacteristicsForUuidAsync yields one
    /// characteristic, whereas Windows returns only what the device has, possibly none.
    /// </summary>
    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattDeviceService service)
        {
            Services = new List<GattDeviceService> { service };
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattDeviceService> Services { get; private set; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCharacteristic characteristic)
        {
            Characteristics = new List<GattCharacteristic> { characteristic };
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; private set; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly BluetoothLEDevice device;

        internal GattDeviceService(BluetoothLEDevice device, Guid uuid)
        {
            this.device = device;
            Uuid = uuid;
        }

        public Guid Uuid { get; private set; }

        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            return Task.FromResult(new GattCharacteristicsResult(new GattCharacteristic(device, characteristicUuid)));
        }

        public void Dispose()
        {
            // The stand-in service holds nothing to release.
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly BluetoothLEDevice device;

        internal GattCharacteristic(BluetoothLEDevice device, Guid uuid)
        {
            this.device = device;
            Uuid = uuid;
        }

        public Guid Uuid { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            byte[] command;
            CryptographicBuffer.CopyToByteArray(value, out command);
            device.Receive(command);
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            device.SetNotifications(this, clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify);
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        internal void RaiseValueChanged(byte[] packet)
        {
            ValueChanged?.Invoke(this, new GattValueChangedEventArgs(CryptographicBuffer.CreateFromByteArray(packet)));
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; private set; }
    }
}
