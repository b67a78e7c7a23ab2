// Stand-in for the WinRT namespaces Windows.Devices.Enumeration and .Pnp, which Mono does not
// have: only what the library calls. Devices come from the stand-in machine (STANDIN_MACHINE):
// its "deviceInterfaces" and "pnpObjects", one print queue interface per "printQueues" entry,
// and one WSD endpoint per "wsdDevices" entry. Filters are AQS conditions "Key:=value" (equals)
// and "Key:~~value" (contains) joined by AND.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ElevatedService;
using Newtonsoft.Json.Linq;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown,
        DeviceInterface,
        DeviceContainer,
        Device,
        DeviceInterfaceClass,
        AssociationEndpoint,
        AssociationEndpointContainer,
        AssociationEndpointService
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted
    }

    /// <summary>A device interface or endpoint with the properties asked for.</summary>
    public sealed class DeviceInformation
    {
        /// <summary>Interface class of print queues.</summary>
        internal const string PrintQueueInterfaceClass = "{0ecef634-6ef0-472a-8085-5ad023ecbccd}";

        internal DeviceInformation(string id, string name, bool isDefault, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            IsDefault = isDefault;
            Properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public bool IsDefault { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            return new AsyncOperation<DeviceInformationCollection>(Task.Run(() => new DeviceInformationCollection(
                StandInMachine.Use(m => Interfaces(m).ToList())
                    .Where(o => DeviceProperties.Matches(aqsFilter, (JObject)o["properties"]))
                    .Select(o => Create(o, additionalProperties)).ToList())));
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(aqsFilter, additionalProperties, kind);
        }

        /// <summary>The machine's device interfaces, with one interface per print queue.</summary>
        private static IEnumerable<JObject> Interfaces(JObject machine)
        {
            IEnumerable<JObject> queues = machine.List("printQueues").OfType<JObject>().Select(q => new JObject
            {
                ["id"] = @"\\?\SWD#PRINTENUM#" + q["deviceInstanceId"] + "#" + PrintQueueInterfaceClass,
                ["name"] = q["name"],
                ["isDefault"] = q["isDefault"],
                ["properties"] = new JObject
                {
                    ["System.Devices.InterfaceClassGuid"] = PrintQueueInterfaceClass,
                    ["System.Devices.InterfaceEnabled"] = true,
                    ["System.Devices.DeviceInstanceId"] = q["deviceInstanceId"],
                    ["System.Devices.ContainerId"] = q["containerId"],
                    ["System.ItemNameDisplay"] = q["name"],
                    ["System.DeviceInterface.PrinterDriverName"] = q["driverName"],
                    ["System.DeviceInterface.PrinterPortName"] = q["portName"],
                },
            });
            return machine.List("deviceInterfaces").OfType<JObject>().Concat(queues);
        }

        internal static DeviceInformation Create(JObject device, IEnumerable<string> additionalProperties)
        {
            return new DeviceInformation((string)device["id"], (string)device["name"], (bool?)device["isDefault"] ?? false,
                DeviceProperties.Select((JObject)device["properties"], additionalProperties));
        }
    }

    public sealed class DeviceInformationCollection : IReadOnlyList<DeviceInformation>
    {
        private readonly List<DeviceInformation> items;

        internal DeviceInformationCollection(List<DeviceInformation> items)
        {
            this.items = items;
        }

        public DeviceInformation this[int index] => items[index];

        public int Count => items.Count;

        public IEnumerator<DeviceInformation> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A change to a device a watcher reported before.</summary>
    public sealed class DeviceInformationUpdate
    {
    }

    /// <summary>
    /// Watches the WSD printer endpoints of the machine: after Start it raises Added for each
    /// "wsdDevices" entry, then EnumerationCompleted, from a thread of its own; Stop raises Stopped.
    /// </summary>
    public sealed class DeviceWatcher
    {
        private readonly string aqsFilter;
        private readonly IEnumerable<string> additionalProperties;
        private readonly DeviceInformationKind kind;

        internal DeviceWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            this.aqsFilter = aqsFilter;
            this.additionalProperties = additionalProperties;
            this.kind = kind;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            new Thread(() =>
            {
                List<JObject> endpoints = kind == DeviceInformationKind.AssociationEndpointService
                    ? StandInMachine.Use(m => m.List("wsdDevices").OfType<JObject>().Select(Endpoint).ToList())
                    : new List<JObject>();
                foreach (JObject endpoint in endpoints.Where(e => DeviceProperties.Matches(aqsFilter, (JObject)e["properties"])))
                {
                    if (Status == DeviceWatcherStatus.Started)
                    {
                        Added?.Invoke(this, DeviceInformation.Create(endpoint, additionalProperties));
                    }
                }
                if (Status == DeviceWatcherStatus.Started)
                {
                    Status = DeviceWatcherStatus.EnumerationCompleted;
                    EnumerationCompleted?.Invoke(this, null);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }

        /// <summary>The print service endpoint Windows shows for a WSD printer.</summary>
        private static JObject Endpoint(JObject device)
        {
            return new JObject
            {
                ["id"] = "WSD#urn:uuid:" + device["uuid"],
                ["name"] = device["name"],
                ["properties"] = new JObject
                {
                    ["System.Devices.Aep.DeviceAddress"] = device["ipAddress"],
                    ["System.Devices.Aep.Category"] = "PrintFax.Printer",
                    ["System.Devices.Aep.ContainerId"] = device["uuid"],
                    ["System.Devices.Aep.Manufacturer"] = device["manufacturer"],
                    ["System.Devices.Aep.ModelName"] = device["modelName"],
                    ["System.Devices.Aep.IsConnected"] = true,
                },
            };
        }
    }

    /// <summary>A device's properties: the AQS conditions the library writes (Key:=value and
    /// Key:~~value joined by AND), and the properties a caller asks for.</summary>
    internal static class DeviceProperties
    {
        /// <summary>The asked-for properties the device has; a JSON array is a string array, as
        /// multi-string properties are.</summary>
        internal static IReadOnlyDictionary<string, object> Select(JObject properties, IEnumerable<string> keys)
        {
            return (keys ?? Enumerable.Empty<string>()).Where(k => properties?[k] != null)
                .ToDictionary(k => k, k => properties[k] is JArray ? (object)properties[k].ToObject<string[]>() : ((JValue)properties[k]).Value);
        }

        internal static bool Matches(string filter, JObject properties)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return true;
            }
            return Regex.Split(filter, @"\s+AND\s+").All(condition =>
            {
                Match match = Regex.Match(condition.Trim(), @"^([^:]+):(=|~~)(.*)$");
                if (!match.Success)
                {
                    throw new ArgumentException("unsupported AQS condition: " + condition);
                }
                string wanted = match.Groups[3].Value.Trim('"').Replace("System.StructuredQueryType.Boolean#", "");
                string actual = properties?[match.Groups[1].Value]?.ToString() ?? "";
                return match.Groups[2].Value == "="
                    ? string.Equals(actual, wanted, StringComparison.OrdinalIgnoreCase)
                    : actual.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
            });
        }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType
    {
        Unknown,
        DeviceInterface,
        DeviceContainer,
        Device,
        DeviceInterfaceClass
    }

    /// <summary>A PnP device or container of the machine's "pnpObjects", with the properties
    /// asked for.</summary>
    public sealed class PnpObject
    {
        private PnpObject(string id, PnpObjectType type, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Type = type;
            Properties = properties;
        }

        public string Id { get; }

        public PnpObjectType Type { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        public static IAsyncOperation<PnpObjectCollection> FindAllAsync(PnpObjectType type, IEnumerable<string> requestedProperties, string aqsFilter)
        {
            return new AsyncOperation<PnpObjectCollection>(Task.Run(() => new PnpObjectCollection(
                Objects(type).Where(o => DeviceProperties.Matches(aqsFilter, (JObject)o["properties"])).Select(o => Create(o, type, requestedProperties)).ToList())));
        }

        /// <summary>The object with the id; an id the machine lacks fails as Windows does.</summary>
        public static IAsyncOperation<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties)
        {
            return new AsyncOperation<PnpObject>(Task.Run(() =>
            {
                JObject found = Objects(type).FirstOrDefault(o => string.Equals((string)o["id"], id, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    throw new ArgumentException("no " + type + " with id " + id);
                }
                return Create(found, type, requestedProperties);
            }));
        }

        private static List<JObject> Objects(PnpObjectType type)
        {
            return StandInMachine.Use(m => m.List("pnpObjects").OfType<JObject>().Where(o => (string)o["type"] == type.ToString()).ToList());
        }

        private static PnpObject Create(JObject pnpObject, PnpObjectType type, IEnumerable<string> requestedProperties)
        {
            return new PnpObject((string)pnpObject["id"], type, DeviceProperties.Select((JObject)pnpObject["properties"], requestedProperties));
        }
    }

    public sealed class PnpObjectCollection : IReadOnlyList<PnpObject>
    {
        private readonly List<PnpObject> items;

        internal PnpObjectCollection(List<PnpObject> items)
        {
            this.items = items;
        }

        public PnpObject this[int index] => items[index];

        public int Count => items.Count;

        public IEnumerator<PnpObject> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
