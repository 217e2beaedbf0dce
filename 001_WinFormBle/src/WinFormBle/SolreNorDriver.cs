/*
 * Runs one BLE sensor session behind static entry points. FindAndConnectDevice creates the shared
 * instance on first use, clears buffered data and stores an optional address filter. It then
 * blocks while FindAndConnectSensor starts a device watcher and polls KnownSensors until a sensor
 * appears or a 5 second timer ends the search. Each watcher update rebuilds KnownSensors from
 * devices whose names start with "PUULSE_" and pass the address filter. Once connected, device
 * events append PPG samples and RR bytes to static buffers under a shared lock, which GetValues
 * and GetRRValues drain, while driverState records progress for GetDriverState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Timers;

using Windows.Devices.Enumeration;

namespace WinFormBle
{
    public class SolreNorDriver
    {
        #region Public Members

        /// <summary>
        /// Each data event appends eight samples here; GetValues copies and then clears the list,
        /// both under lockObject.
        /// </summary>
        public static List<float> PPGValues = new List<float>();
        /// <summary>
        /// Raw RR bytes from each packet are appended here and drained by GetRRValues under
        /// lockObject.
        /// </summary>
        public static List<byte> RRPackets = new List<byte>();
        #endregion

        #region Public Delegates

        public delegate void SolreNorDelegate();
        #endregion

        #region Private Members

        /// <summary>
        /// Guards PPGValues, RRPackets and batteryLevel between device event threads and the static
        /// readers.
        /// </summary>
        private static object lockObject = new Object();

        /// <summary>
        /// -1 means no battery reading has arrived since the last ClearData.
        /// </summary>
        private static int batteryLevel = -1;
        private static DriverState driverState = DriverState.Undefined;

        /// <summary>
        /// When true, IsValidAddress accepts only devices whose address is a key in btAddress
        /// mapped to true; when false, every device with a matching name passes.
        /// </summary>
        private static bool searchByBTAddress = false;
        /// <summary>
        /// FindAndConnectDevice leaves exactly one entry here: the requested address mapped to
        /// true.
        /// </summary>
        private static Dictionary<string, bool> btAddress = new Dictionary<string, bool>();
        
        private DateTime timeLast = DateTime.MinValue;

        /// <summary>
        /// Created lazily by Instance; the static methods reach the driver only through this field.
        /// </summary>
        private static SolreNorDriver _instance;
        private DeviceScan _deviceScan;
        private SolreNorDevice solreNorDevice;

        private string _DeviceNotifyMessage = "";
        private NotifyType _DeviceNotifyType;

        private System.Timers.Timer scanTimer;

        private bool _isManuallyDisconnected;
        private bool _isLookingForSensor;
        private SensorViewModel _selectedSensor;

        #endregion

        #region Public Members

        public List<SensorViewModel> KnownSensors = new List<SensorViewModel>();

        #endregion

        #region Constructor

        public SolreNorDriver()
        {
            _deviceScan = new DeviceScan();

            if (_deviceScan != null)
            {
                    // Each change in the watcher's device list flows into DeviceListChanged, which
                    // rebuilds KnownSensors.
                    _deviceScan.DeviceListChanged += DeviceListChanged;
            }

            solreNorDevice = new SolreNorDevice();

            if (solreNorDevice != null)
            {
                // Each handler is removed before it is added, so it is attached only once to this
                // device object.
                solreNorDevice.SolreNorDataChanged -= OnSolreNorDeviceDataChanged;
                solreNorDevice.SolreNorDataChanged += OnSolreNorDeviceDataChanged;

                solreNorDevice.SolreNorRRDataChanged -= SolreNorDevice_SolreNorRRDataChanged;
                solreNorDevice.SolreNorRRDataChanged += SolreNorDevice_SolreNorRRDataChanged;

                solreNorDevice.SolreNorBatteryChanged -= SolreNorDevice_SolreNorBatteryChanged;
                solreNorDevice.SolreNorBatteryChanged += SolreNorDevice_SolreNorBatteryChanged;

                solreNorDevice.Notify -= OnSolreNorDeviceNotify;
                solreNorDevice.Notify += OnSolreNorDeviceNotify;

                solreNorDevice.ConnectionStatusChanged -= OnSolreNorDeviceConnectionChanged;
                solreNorDevice.ConnectionStatusChanged += OnSolreNorDeviceConnectionChanged;
            }

            scanTimer = new System.Timers.Timer();

            if (scanTimer != null)
            {
                // One-shot 5000 ms search window: with AutoReset false, Elapsed fires once per
                // Start, and OnScanTimerTick then stops the watcher and ends the polling loop.
                scanTimer.Interval = 5000;
                scanTimer.Elapsed += OnScanTimerTick;
                scanTimer.AutoReset = false;
            }

            // These calls only reserve room; the lists still grow past 2000 and 300 entries if no
            // caller drains them.
            PPGValues.Capacity = 2000;
            RRPackets.Capacity = 300;
        }

        private void SolreNorDevice_SolreNorBatteryChanged(object sender, SolreNorBatteryEventArgs e)
        {
            lock (lockObject)
            {
                // The latest reported level replaces any earlier one.
                batteryLevel = e.Battery;
            }
        }

        private void SolreNorDevice_SolreNorRRDataChanged(object sender, SolreNorRRDataEventArgs e)
        {
            lock (lockObject)
            {
                // Bytes are concatenated in arrival order, so packet boundaries are not kept in
                // RRPackets.
                RRPackets.AddRange(e.Packet.GetData());
            }
        }
        #endregion

        #region Public Properties

        public DeviceScan DeviceScan
        {
            get { return _deviceScan; }
        }

        public String DeviceNotifyMessage
        {
            get { return _DeviceNotifyMessage; }
            set { _DeviceNotifyMessage = value; }
        }

        public NotifyType DeviceNotifyType
        {
            get { return _DeviceNotifyType; }
            set { _DeviceNotifyType = value; }
        }

        public bool IsManuallyDisconnected
        {
            get { return _isManuallyDisconnected; }
            set { _isManuallyDisconnected = value; }
        }

        //Checks if a sensor search is running
        public bool IsLookingForSensor
        {
            get { return _isLookingForSensor; }
            set
            {
                if (_isLookingForSensor != value)
                {
                    _isLookingForSensor = value;
                }
            }
        }

        public SensorViewModel SelectedSensor
        {
            get { return _selectedSensor; }
            set
            {
                if (_selectedSensor != value)
                {
                    _selectedSensor = value;
                }
            }
        }
        #endregion


        #region Public Functions
        /// <summary>
        /// Every static entry point calls this before using _instance, so the driver exists first.
        /// </summary>
        public static SolreNorDriver Instance()
        {
            if (_instance == null)
            {
                _instance = new SolreNorDriver();
            }
            return _instance;
        }
        /// <summary>
        /// Blocks the caller until the search and connection attempt end. value becomes 1 when the
        /// connect succeeds, and 0 when no sensor appeared within the 5 s window or the connect
        /// failed.
        /// </summary>
        public static void FindAndConnectDevice(string deviceAddress, bool useDeviceAddress, ref int value)
        {
            bool success = false;
            // Reset here so GetDriverState does not report the previous session's state during the
            // new search.
            driverState = DriverState.Undefined;
            Instance();

            // Drops samples, RR bytes and the battery level left from any earlier session.
            ClearData();

            searchByBTAddress = useDeviceAddress;
            btAddress.Clear();
            // Example: FindAndConnectDevice("X", true, ref v) leaves btAddress as {"X": true}, so
            // only a device whose address property's ToString() equals "X" is accepted.
            btAddress[deviceAddress] = true;

            // Wait() holds the calling thread until FindAndConnectSensor completes; the async work
            // itself runs on the thread pool.
            Task.Run(async () => {
                success = await _instance.FindAndConnectSensor();
            }).Wait();

            value = success ? 1 : 0;
        }

        public static void DisconnectDevice()
        {
            Instance();

            Task.Run(async () => {

                // SensorStop sets IsManuallyDisconnected first, so the resulting connection change
                // does not set LOST_CONNECTION.
                await _instance.SensorStop();
            }).Wait();
        }

        public static List<float> GetValues()
        {
            List<float> values = new List<float>();

            // Copying and clearing under one lock means a sample added concurrently is either
            // returned now or kept for the next call.
            lock (lockObject)
            {
                values.AddRange(PPGValues);
                PPGValues.Clear();
            }

            return values;
        }

        public static List<byte> GetRRValues()
        {
            List<byte> packets = new List<byte>();

            lock (lockObject)
            {
                packets.AddRange(RRPackets);
                RRPackets.Clear();
            }

            return packets;
        }

        public static int GetBattery()
        {
            // Still -1 until a battery event arrives after ClearData.
            return batteryLevel;
        }

        public static int GetDriverState()
        {
            // Exposes the DriverState enum as its underlying int value.
            return (int)driverState;
        }

        private static void ClearData()
        {
            lock (lockObject)
            {
                PPGValues.Clear();
                RRPackets.Clear();
                batteryLevel = -1;
            }
        }

        #endregion

        #region EventHandlers

        // Triggers when timer runs out, stops the watcher and ends the sensor search
        private void OnScanTimerTick(object sender, Object e)
        {
            if (scanTimer != null)
            {
                // Because AutoReset is false, this tick is the timer's only firing for the current
                // Start.
                scanTimer.Stop();
            }
        
            if (this.DeviceScan != null && this.DeviceScan.deviceWatcher != null)
            {
                this.DeviceScan.StopBleDeviceWatcher();
            }

            // Clearing the flag makes FindAndConnectSensor's loop exit, with its result still
            // false if no sensor was picked.
            IsLookingForSensor = false;
        }

        private void DeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            // The rebuild runs on the thread pool and is not awaited, so the watcher's event
            // thread does not wait for it.
            Task.Run(async () => {
                await UpdateDeviceListAsync(e);
            });
        }

        /// <summary>
        /// Returns true whenever filtering is off. Otherwise it returns false when the device lacks
        /// an address property or the address is not a key in btAddress.
        /// </summary>
        private bool IsValidAddress(DeviceInformation device)
        {
            if (searchByBTAddress)
            {
                object address;
                if (device.Properties.TryGetValue("System.Devices.Aep.DeviceAddress", out address))
                {
                    bool result;
                    if (btAddress.TryGetValue(address.ToString(), out result))
                    {
                        return result;
                    }
                }
                return false;
            }

            return true;
        }
      
        private async Task UpdateDeviceListAsync(DeviceListChangedEventArgs e)
        {
            // Taking lock (this) orders this rebuild with FindAndConnectSensor's clear and reads
            // of KnownSensors.
            lock (this)
            {
                try
                {
                    // The list is rebuilt from scratch on every change, so it mirrors the latest
                    // watcher snapshot.
                    KnownSensors.Clear();

                    // The state is set to NotFound first and changes to Found only if at least one
                    // device matches.
                    driverState = DriverState.NotFound;

                    foreach (DeviceInformation device in e.KnownDevices)
                    {
                        // Example: with filtering on and btAddress {"X": true}, a device named
                        // "PUULSE_7" with address "Y" is skipped, while one with address "X" is
                        // added.
                        if ((device.Name.StartsWith("PUULSE_")) && IsValidAddress(device))
                        {
                            driverState = DriverState.Found;
                            SensorViewModel sensorView = new SensorViewModel() { DeviceId = device.Id, DeviceName = device.Name };
                            KnownSensors.Add(sensorView);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        //Raised when there an event triggered by the Device
        private void OnSolreNorDeviceNotify(Object sender, NotifyEventArgs e)
        {
            DeviceNotifyType = (NotifyType)e.Type;
            DeviceNotifyMessage = e.Message;

            // Only error notifications change driverState, and they take the state the device
            // reports in e.State.
            if (DeviceNotifyType == NotifyType.ErrorMessage)
            {
                driverState = e.State;
            }

            Console.WriteLine("TYPE: {0}  MESSAGE: {1}", DeviceNotifyType.ToString(), DeviceNotifyMessage);
        }

        //Raised when new data is available from SolreNorDevice (PPG values)
        private void OnSolreNorDeviceDataChanged(Object sender, SolreNorDataEventArgs e)
        {
            lock (lockObject)
            {
                // Each packet yields exactly eight samples, read by index 0 to 7.
                for (int i = 0; i < 8; i++)
                {
                    float ppgVal = e.Packet.GetECGVal(i);
                    PPGValues.Add(ppgVal);
                }

                // Any data packet marks the driver as streaming.
                driverState = DriverState.DataStreaming; 
            }
        }

        private void OnSolreNorDeviceConnectionChanged(Object sender, ConnectionStatusChangedEventArgs args)
        {
            Console.WriteLine("CONNECTION STATUS HAS CHANGED.");
            // Only disconnects are handled; a connect event leaves driverState as SensorStart set
            // it.
            if (args.IsConnected == false)
            {
                if (IsManuallyDisconnected == false)
                {
                    // An unplanned drop is recorded once as LOST_CONNECTION. Setting the flag
                    // keeps later disconnect events from repeating it until SensorStart clears the
                    // flag.
                    IsManuallyDisconnected = true;

                    DeviceNotifyMessage = "LOST_CONNECTION";
                }
                driverState = DriverState.Disconnected;
            }
        }

        #endregion

        #region Public Methods

        public async Task<bool> SensorStart(String deviceId, String deviceName)
        {
            // Cleared so that a later unplanned disconnect is reported as LOST_CONNECTION.
            IsManuallyDisconnected = false;
            timeLast = DateTime.MinValue;
            driverState = DriverState.Connecting;

            bool result = false;
            
            // With an empty deviceId no connect is tried, and the method returns false.
            if (deviceId.Length > 0)
            {
                result = await solreNorDevice.ConnectDevice(deviceId);
            }

            return result;
        }

        public async Task<bool> SensorStop()
        {
            // Set before disconnecting so the resulting ConnectionStatusChanged is treated as
            // intentional.
            IsManuallyDisconnected = true;
            return await solreNorDevice.DisconnectDevice();
        }

        /// <summary>
        /// Connects to the first sensor that appears in KnownSensors, checking every 250 ms. It
        /// returns false when the scan timer ends the search first.
        /// </summary>
        public async Task<bool> FindAndConnectSensor()
        {
            bool result = false;
            lock (this)
            {
                // Cleared under the same lock the rebuild takes, so entries from an earlier scan
                // are not picked.
                KnownSensors.Clear();
            }
            this.DeviceScan.StartBleDeviceWatcher();

            // Stopped first so a window still running from an earlier search starts over.
            scanTimer.Stop();
            scanTimer.Start();
            IsLookingForSensor = true;
            driverState = DriverState.Scanning;

            // The loop ends either after one connect attempt or when OnScanTimerTick clears the
            // flag.
            while(IsLookingForSensor)
            {
                // Read under the lock that the list rebuilds take.
                SensorViewModel sensor;
                lock (this)
                {
                    sensor = KnownSensors.FirstOrDefault();
                }

                if (sensor != null)
                {
                    SelectedSensor = sensor;
                    // The watcher and timer keep running during and after the connect; the timer
                    // tick stops the watcher when the 5 s window ends.
                    result = await SensorStart(SelectedSensor.DeviceId, SelectedSensor.DeviceName);

                    // The loop ends whatever the connect result, so a failed connect is not
                    // retried with another sensor.
                    IsLookingForSensor = false;
                }
                else
                {
                    // With a 250 ms poll, about 20 checks fit in the 5 s window.
                    await Task.Delay(250);
                }
            }

            return result;
        }

        #endregion
    }
}
