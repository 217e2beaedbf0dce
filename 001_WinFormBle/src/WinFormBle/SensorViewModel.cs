/*
 * Holds a sensor's id and name, plus a short form of the id derived whenever the id is set.
 */
using System;
using System.Linq;

namespace WinFormBle
{
    public class SensorViewModel
    {
        // Device id
        private string _deviceId = "";
        public string DeviceId
        {
            set
            {
                _deviceId = value;
                // Takes the last 17 characters of the id, and Math.Max keeps the whole id when it
                // is shorter. A null value throws here.
                DeviceMac = _deviceId.Substring(Math.Max(0, _deviceId.Length - 17));
            }
            get { return _deviceId; }
        }

        private string _deviceName = "";
        public string DeviceName
        {
            set { _deviceName = value; }
            get { return _deviceName; }
        }

        private string _deviceMac = "";
        public string DeviceMac
        {
            set { _deviceMac = value; }
            get { return _deviceMac; }
        }
    }
}
