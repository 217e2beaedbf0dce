/*
 * Wraps one sensor connection. ConnectDevice opens the device by id, takes the first UART service
 * and its RX and TX characteristics, turns on TX notifications and writes the stream command to
 * RX; DisconnectDevice undoes those steps and releases the device. Each incoming notification
 * becomes a SolreNorPacket and is dispatched by its id to the ECG, RR or battery event. Link
 * changes and failed steps are reported through ConnectionStatusChanged and Notify. The three
 * fields hold the open objects between the two calls; they are null before connecting and after
 * DisconnectDevice.
 */
using System;
using System.Threading.Tasks;
using SolreNor;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;

namespace WinFormBle
{
    /// <summary>
    /// Talks to one sensor over the Nordic UART service: commands are written to the RX
    /// characteristic, packets arrive as notifications of the TX characteristic.
    /// </summary>
    public class SolreNorDevice
    {
        private static readonly Guid UartServiceUuid = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartRxCharacteristicUuid = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartTxCharacteristicUuid = new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        private BluetoothLEDevice bluetoothLeDevice;
        private GattDeviceService uartService;
        private GattCharacteristic txCharacteristic;

        public event EventHandler<SolreNorDataEventArgs> SolreNorDataChanged;
        public event EventHandler<SolreNorRRDataEventArgs> SolreNorRRDataChanged;
        public event EventHandler<SolreNorBatteryEventArgs> SolreNorBatteryChanged;
        public event EventHandler<NotifyEventArgs> Notify;
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Connects, subscribes to the sensor's packets and starts the ECG stream. A failed step
        /// raises Notify with the DriverState that names it and returns false.
        /// </summary>
        public async Task<bool> ConnectDevice(string deviceId)
        {
            bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(deviceId);
            if (bluetoothLeDevice == null)
            {
                return Failed("Failed to connect to device.", DriverState.FailedToConnect);
            }
            // Subscribed before the first GATT call, so a status change caused by that call is
            // already reported.
            bluetoothLeDevice.ConnectionStatusChanged += BluetoothLeDevice_ConnectionStatusChanged;

            GattDeviceServicesResult services = await bluetoothLeDevice.GetGattServicesForUuidAsync(UartServiceUuid);
            if (services.Status != GattCommunicationStatus.Success || services.Services.Count == 0)
            {
                // On this or any later failure, the fields set so far stay set; DisconnectDevice
                // null-checks each field and releases them.
                return Failed("Cannot connect to the UART service.", DriverState.CannotConnectService);
            }
            // Only the first matching service is used, and likewise only the first of each
            // characteristic below.
            uartService = services.Services[0];

            GattCharacteristicsResult rx = await uartService.GetCharacteristicsForUuidAsync(UartRxCharacteristicUuid);
            GattCharacteristicsResult tx = await uartService.GetCharacteristicsForUuidAsync(UartTxCharacteristicUuid);
            if (rx.Status != GattCommunicationStatus.Success || rx.Characteristics.Count == 0 ||
                tx.Status != GattCommunicationStatus.Success || tx.Characteristics.Count == 0)
            {
                return Failed("Failed to read the UART characteristics.", DriverState.FailedToReadCharacteristic);
            }
            txCharacteristic = tx.Characteristics[0];
            // The handler is attached before notifications are turned on, so the first
            // notification already has a handler.
            txCharacteristic.ValueChanged += Characteristic_ValueChanged;

            GattCommunicationStatus status = await txCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.Notify);
            // The stream command is sent only once notifications are on. A failed write leaves its
            // code in status, so both failures end in the same SubscribeError report.
            if (status == GattCommunicationStatus.Success)
            {
                // Two bytes: the set-stream id, then the option that selects the ECG stream.
                byte[] command = { (byte)fp_id_t.FP_ID_SET_STREAM, (byte)opt_stream_t.OPT_STREAM_ECG };
                status = await rx.Characteristics[0].WriteValueAsync(CryptographicBuffer.CreateFromByteArray(command));
            }
            if (status != GattCommunicationStatus.Success)
            {
                return Failed("Failed to subscribe to the sensor's packets.", DriverState.SubscribeError);
            }

            // Connected is reported only after every step above has succeeded.
            Notify?.Invoke(this, new NotifyEventArgs("Connected.", NotifyType.StatusMessage, DriverState.Connected));
            return true;
        }

        /// <summary>
        /// Unsubscribes and releases the device, then reports it disconnected; false when nothing is
        /// connected or unsubscribing fails.
        /// </summary>
        public async Task<bool> DisconnectDevice()
        {
            // When nothing is open, no event is raised.
            if (bluetoothLeDevice == null)
            {
                return false;
            }

            bool result = true;
            if (txCharacteristic != null)
            {
                GattCommunicationStatus status = await txCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None);
                // A failed unsubscribe is reported but does not stop the release below; it only
                // makes the result false.
                if (status != GattCommunicationStatus.Success)
                {
                    result = Failed("Failed to unsubscribe from the sensor's packets.", DriverState.UnsubscribeError);
                }
                // Detached whatever the unsubscribe status was, so later notifications no longer
                // reach the data events.
                txCharacteristic.ValueChanged -= Characteristic_ValueChanged;
                txCharacteristic = null;
            }
            if (uartService != null)
            {
                uartService.Dispose();
                uartService = null;
            }
            // The status handler is removed before Dispose, so the disconnect is reported only by
            // the explicit event below, once per call.
            bluetoothLeDevice.ConnectionStatusChanged -= BluetoothLeDevice_ConnectionStatusChanged;
            bluetoothLeDevice.Dispose();
            bluetoothLeDevice = null;

            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(false));
            return result;
        }

        /// <summary>
        /// Always returns false, so each failing step can end with return Failed(...).
        /// </summary>
        private bool Failed(string message, DriverState state)
        {
            Notify?.Invoke(this, new NotifyEventArgs(message, NotifyType.ErrorMessage, state));
            return false;
        }

        private void BluetoothLeDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // Only Connected counts as true; args is not read.
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(sender.ConnectionStatus == BluetoothConnectionStatus.Connected));
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Runs on whichever thread raises ValueChanged, and the data events are raised on that
            // same thread.
            byte[] notification;
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out notification);
            // An empty notification has no id byte, so the packet constructor throws on it.
            SolreNorPacket packet = new SolreNorPacket(notification);

            // Ids other than these three are dropped without any event.
            switch (packet.Id)
            {
                case fp_id_t.FP_ID_ECG_DATA:
                    SolreNorDataChanged?.Invoke(this, new SolreNorDataEventArgs(packet));
                    break;
                case fp_id_t.FP_ID_RR_DATA:
                    SolreNorRRDataChanged?.Invoke(this, new SolreNorRRDataEventArgs(packet));
                    break;
                case fp_id_t.FP_ID_GAUGE_DATA:
                    // A gauge packet without a payload would throw at index 0.
                    SolreNorBatteryChanged?.Invoke(this, new SolreNorBatteryEventArgs(packet.GetData()[0]));
                    break;
            }
        }
    }
}
