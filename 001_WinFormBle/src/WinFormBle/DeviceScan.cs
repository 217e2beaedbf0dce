using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace WinFormBle
{
    public class DeviceScan
    {
        /// <summary>
        /// Guarded by lock (this) in the watcher handlers, which run on Windows Runtime threads.
        /// </summary>
        private List<DeviceInformation> KnownDevices = new List<DeviceInformation>();
        /// <summary>
        /// Devices reported without a name, kept until an update gives them one; same lock.
        /// </summary>
        private List<DeviceInformation> UnknownDevices = new List<DeviceInformation>();
        public DeviceWatcher deviceWatcher;

        protected virtual void OnDeviceListChanged(DeviceListChangedEventArgs e)
        {
            EventHandler<DeviceListChangedEventArgs> handler = DeviceListChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;


        // Starting BLE device scanning
        public void StartBleDeviceWatcher()
        {
            // A watcher from an earlier call is stopped so it does not go on scanning.
            if (this.deviceWatcher != null)
            {
                StopBleDeviceWatcher();
            }

            // Additional properties we would like about the device.
            string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable" };

            // BLE Protocol ID:
            string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

            // Create Device Watcher class
            this.deviceWatcher = DeviceInformation.CreateWatcher(
                    aqsAllBluetoothLEDevices,
                    requestedProperties,
                    DeviceInformationKind.AssociationEndpoint);

            // Handlers are attached before Start so no Added event is missed.
            this.deviceWatcher.Added += DeviceWatcher_Added;
            this.deviceWatcher.Updated += DeviceWatcher_Updated;
            this.deviceWatcher.Removed += DeviceWatcher_Removed;

            // Cleared before Start so devices from an earlier scan are not carried over.
            lock (this)
            {
                this.KnownDevices.Clear();
                this.UnknownDevices.Clear();
            }
            this.deviceWatcher.Start();
        }

        // Stopping BLE device scanning
        public void StopBleDeviceWatcher()
        {
            this.deviceWatcher.Added -= DeviceWatcher_Added;
            this.deviceWatcher.Updated -= DeviceWatcher_Updated;
            this.deviceWatcher.Removed -= DeviceWatcher_Removed;

            this.deviceWatcher.Stop();
            this.deviceWatcher = null;
        }

        /// <summary>
        /// Linear search by Id; returns null when the device is not in the list.
        /// </summary>
        private DeviceInformation FindBluetoothLEDeviceDisplay(string id)
        {
            foreach (DeviceInformation bleDeviceDisplay in this.KnownDevices)
            {
                if (bleDeviceDisplay.Id == id)
                {
                    return bleDeviceDisplay;
                }
            }

            return null;
        }


        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            lock (this)
            {
                // Events from a previous watcher are ignored once a new one replaces it.
                if (sender == this.deviceWatcher)
                {
                    // Unnamed devices wait in UnknownDevices and duplicate Ids are skipped, yet the
                    // list event still fires.
                    if (FindBluetoothLEDeviceDisplay(deviceInfo.Id) == null && deviceInfo.Name != string.Empty)
                    {
                        // Add the new element to the end of the list of devices.
                        KnownDevices.Add(deviceInfo);
                    }
                    else if (deviceInfo.Name == string.Empty)
                    {
                        UnknownDevices.Add(deviceInfo);
                    }

                    // A copy is passed so handlers cannot change the list under the lock.
                    DeviceListChangedEventArgs args = new DeviceListChangedEventArgs();

                    foreach (DeviceInformation device in this.KnownDevices)
                    {
                        args.KnownDevices.Add(device);
                    }
                    OnDeviceListChanged(args);
                }
            }
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            lock (this)
            {
                if (sender == this.deviceWatcher)
                {
                    DeviceInformation bleDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);

                    // An update for a known device changes it in place and raises no event.
                    if (bleDeviceDisplay != null)
                    {
                        // Update the existing Bluetooth device in the list.
                        bleDeviceDisplay.Update(deviceInfoUpdate);
                    }
                    else
                    {
                        // An update that names an unnamed device adds it to the list; any update
                        // for a device not in the list is reported.
                        DeviceInformation unknownDevice = UnknownDevices.Find(device => device.Id == deviceInfoUpdate.Id);
                        if (unknownDevice != null)
                        {
                            unknownDevice.Update(deviceInfoUpdate);
                            if (unknownDevice.Name != string.Empty)
                            {
                                UnknownDevices.Remove(unknownDevice);
                                KnownDevices.Add(unknownDevice);
                            }
                        }

                        DeviceListChangedEventArgs args = new DeviceListChangedEventArgs();

                        foreach (DeviceInformation device in this.KnownDevices)
                        {
                            args.KnownDevices.Add(device);
                        }
                        OnDeviceListChanged(args);
                    }
                }
            }
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            lock (this)
            {
                Console.WriteLine("Removed {0}", deviceInfoUpdate.Id);

                if (sender == this.deviceWatcher)
                {
                    DeviceInformation bleDeviceDisplay = FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id);

                    // A removal of an unknown Id still raises the list event.
                    if (bleDeviceDisplay != null)
                    {
                        // Remove the existing Bluetooth device from the list.
                        KnownDevices.Remove(bleDeviceDisplay);
                    }

                    DeviceListChangedEventArgs args = new DeviceListChangedEventArgs();

                    foreach (DeviceInformation device in this.KnownDevices)
                    {
                        args.KnownDevices.Add(device);
                    }
                    OnDeviceListChanged(args);
                }
            }
        }
    }
}
