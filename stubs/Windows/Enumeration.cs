// Stand-in for the Windows Runtime's Windows.Devices.Enumeration: a watcher that reports the devices
// that DevicesInRange lists, and a later line for a device already reported as an update of its name.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public class DeviceInformation
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal DeviceInformation(DeviceInRange device)
        {
            Id = device.Id;
            Name = device.Name;
            properties["System.Devices.Aep.DeviceAddress"] = device.Address;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public IReadOnlyDictionary<string, object> Properties
        {
            get { return properties; }
        }

        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (KeyValuePair<string, object> property in updateInfo.Properties)
            {
                properties[property.Key] = property.Value;
            }
            object name;
            if (updateInfo.Properties.TryGetValue("System.ItemNameDisplay", out name))
            {
                Name = (string)name;
            }
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(DeviceInRange device)
        {
            Id = device.Id;
            Properties = new Dictionary<string, object> { { "System.ItemNameDisplay", device.Name } };
        }

        public string Id { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; }
    }

    public class DeviceWatcher
    {
        private volatile bool stopped;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
#pragma warning disable 0067 // devices in range do not leave while a watcher runs
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
#pragma warning restore 0067

        /// <summary>
        /// Reports each device in range in file order on a pool thread after Start returns, one
        /// every 50 ms, as a radio hears their advertisements one after another. A line for a device
        /// already reported is reported as an update that gives its name.
        /// </summary>
        public void Start()
        {
            List<DeviceInRange> devices = DevicesInRange.Read();
            HashSet<string> reported = new HashSet<string>();

            Task.Run(async () =>
            {
                foreach (DeviceInRange device in devices)
                {
                    await Task.Delay(50);
                    if (stopped)
                    {
                        return;
                    }
                    if (reported.Add(device.Id))
                    {
                        Added?.Invoke(this, new DeviceInformation(device));
                    }
                    else
                    {
                        Updated?.Invoke(this, new DeviceInformationUpdate(device));
                    }
                }
            });
        }

        public void Stop()
        {
            stopped = true;
        }
    }
}
