/*
 * Event data that carries the current list of discovered devices.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace WinFormBle
{
    public class DeviceListChangedEventArgs : EventArgs
    {
        public List<DeviceInformation> KnownDevices = new List<DeviceInformation>();
    }
}
