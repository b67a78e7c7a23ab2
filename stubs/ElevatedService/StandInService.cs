// Stand-in for the elevated Windows service behind the Bridge's RPC endpoint. It answers the
// capabilities WindowsNTService, WindowsRegistryService, DeviceService and PsdrService by
// reading and changing the stand-in machine (StandInMachine). A reply is {"result": …}, or
// {"errorCode": 8xxx, "errorParams": […]} with the codes of the Bridge's error tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ElevatedService
{
    public static class StandInService
    {
        // Error codes: 8000 + the index of the Bridge's error tables.
        private const int FunctionNotFound = 8001;
        private const int ParameterMissing = 8003;
        private const int NotFound = 8004;
        private const int ElevationDeclined = 8005;
        private const int TaskNotFound = 8005;
        private const int ElevationTimeout = 8006;

        private const ulong Running = 4;
        private const ulong Stopped = 1;
        private const ulong Disabled = 4;
        private const int DeviceHasProblem = 0x400;
        private const int ProblemDisabled = 22;
        private const int PrinterStatusPaused = 0x1;
        private const int PrinterStatusOffline = 0x80;
        private const int PrinterAttributeWorkOffline = 0x400;
        private const int JobStatusError = 0x2;
        private const int JobErrorAgeLimitSeconds = 60;

        private sealed class ServiceError : Exception
        {
            public ServiceError(int code, params object[] errorParams)
            {
                Code = code;
                ErrorParams = errorParams;
            }

            public int Code { get; }

            public object[] ErrorParams { get; }
        }

        private static readonly Dictionary<string, Dictionary<uint, Func<JObject, JObject, JToken>>> capabilities =
            new Dictionary<string, Dictionary<uint, Func<JObject, JObject, JToken>>>
        {
            ["WindowsNTService"] = new Dictionary<uint, Func<JObject, JObject, JToken>>
            {
                [2] = (m, r) => StartService(m, Service(m, r)),
                [4] = (m, r) => { Service(m, r)["state"] = Stopped; return true; },
                [8] = (m, r) => (ulong)Service(m, r)["state"],
                [16] = (m, r) => (ulong)Service(m, r)["startupType"],
                [32] = (m, r) => { Service(m, r)["startupType"] = (ulong)r["serviceStartupType"]; return true; },
            },
            ["WindowsRegistryService"] = new Dictionary<uint, Func<JObject, JObject, JToken>>
            {
                [0] = (m, r) => KeyExists(m, KeyPath(r)),
                [2] = (m, r) => { Key(m, KeyPath(r), true); return true; },
                [4] = (m, r) => new JObject(Key(m, KeyPath(r), false).Properties().Where(p => p.Name.Equals((string)r["regKeyValueName"], StringComparison.OrdinalIgnoreCase)).Select(p => new JProperty(p))),
                [8] = (m, r) => Key(m, KeyPath(r), false),
                [16] = (m, r) => WriteValue(m, r),
                [32] = (m, r) => DeleteKey(m, KeyPath(r)),
                [64] = (m, r) => Key(m, KeyPath(r), true).Remove((string)r["regKeyValueName"]),
                [128] = (m, r) => SubKeys(m, KeyPath(r)),
            },
            ["DeviceService"] = new Dictionary<uint, Func<JObject, JObject, JToken>>
            {
                [2] = (m, r) => DeviceResult(Devices(m, r), d => { d["status"] = (int)d["status"] | DeviceHasProblem; d["problem"] = ProblemDisabled; return "Disabled"; }),
                [4] = (m, r) => DeviceResult(Devices(m, r), d => { d["status"] = (int)d["status"] & ~DeviceHasProblem; d["problem"] = 0; return "Enabled"; }),
                [8] = (m, r) => DeviceResult(Devices(m, r), d => $"{d["name"]}\nStatus: {d["status"]}, Problem: {d["problem"]}"),
            },
            ["PsdrService"] = PsdrCommands(),
        };

        /// <summary>The elevated service's version, from the machine.</summary>
        public static string Version
        {
            get { return StandInMachine.Use(m => (string)m["elevatedService"]?["version"]); }
        }

        /// <summary>Runs one command on the machine and returns the JSON reply.</summary>
        public static string Handle(string capabilityName, uint commandCode, string requestJson)
        {
            try
            {
                Dictionary<uint, Func<JObject, JObject, JToken>> commands;
                Func<JObject, JObject, JToken> command;
                if (!capabilities.TryGetValue(capabilityName, out commands) || !commands.TryGetValue(commandCode, out command))
                {
                    throw new ServiceError(FunctionNotFound, capabilityName + "." + commandCode);
                }
                JObject request = JObject.Parse(requestJson);
                return new JObject { ["result"] = StandInMachine.Use(m => command(m, request)) ?? JValue.CreateNull() }.ToString();
            }
            catch (ServiceError e)
            {
                return new JObject { ["errorCode"] = e.Code, ["errorParams"] = new JArray(e.ErrorParams) }.ToString();
            }
        }

        private static string Required(JObject request, string name)
        {
            string value = (string)request[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new ServiceError(ParameterMissing, name);
            }
            return value;
        }

        #region WindowsNTService

        private static JObject Service(JObject machine, JObject request)
        {
            string name = Required(request, "serviceName");
            return machine.List("services").Find("name", name) ?? throw new ServiceError(NotFound, name);
        }

        /// <summary>A disabled service does not start. Starting the elevated service asks the user
        /// to elevate: the machine's elevationAnswer is Accepted, Declined or Timeout.</summary>
        private static bool StartService(JObject machine, JObject service)
        {
            string answer = (string)machine["elevatedService"]?["elevationAnswer"] ?? "Accepted";
            if ((string)service["name"] == (string)machine["elevatedService"]?["name"] && answer != "Accepted")
            {
                throw new ServiceError(answer == "Timeout" ? ElevationTimeout : ElevationDeclined, service["name"]);
            }
            if ((ulong)service["startupType"] == Disabled)
            {
                return false;
            }
            service["state"] = Running;
            return true;
        }

        #endregion

        #region WindowsRegistryService

        private static string KeyPath(JObject request)
        {
            return Required(request, "keyPath").TrimEnd('\\');
        }

        private const string PrintersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\";
        private const string TcpIpPortsKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";

        private static JObject StringValue(JToken data)
        {
            return new JObject { ["dataType"] = 1, ["valueData"] = data };
        }

        /// <summary>The registry as Windows shows it: each print queue's and Standard TCP/IP port's
        /// key made from its entry, and the machine's own keys, whose values win.</summary>
        private static JObject RegistryView(JObject machine)
        {
            var view = new JObject();
            foreach (JObject queue in machine.List("printQueues"))
            {
                view[PrintersKey + queue["name"]] = new JObject { ["Port"] = StringValue(queue["portName"]), ["Printer Driver"] = StringValue(queue["driverName"]) };
            }
            foreach (JObject port in machine.List("ports").OfType<JObject>().Where(p => (string)p["description"] == "Standard TCP/IP Port"))
            {
                view[TcpIpPortsKey + port["name"]] = new JObject { ["HostName"] = StringValue(port["hostAddress"]) };
            }
            foreach (JProperty key in ((JObject)(machine["registry"] ?? (machine["registry"] = new JObject()))).Properties())
            {
                JProperty derived = view.Properties().FirstOrDefault(p => p.Name.Equals(key.Name, StringComparison.OrdinalIgnoreCase));
                var values = (JObject)(derived?.Value ?? (view[key.Name] = new JObject()));
                values.Merge(key.Value);
            }
            return view;
        }

        private static IEnumerable<JProperty> KeysUnder(JObject registry, string path)
        {
            return registry.Properties().Where(p => p.Name.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase));
        }

        private static bool KeyExists(JObject machine, string path)
        {
            JObject view = RegistryView(machine);
            return view.Properties().Any(p => p.Name.Equals(path, StringComparison.OrdinalIgnoreCase)) || KeysUnder(view, path).Any();
        }

        /// <summary>
        /// The key's values. create: the machine's own key, made when missing, to write to.
        /// Otherwise the key as Windows shows it; a key missing with no sub-keys is an error.
        /// </summary>
        private static JObject Key(JObject machine, string path, bool create)
        {
            JObject registry = create ? (JObject)(machine["registry"] ?? (machine["registry"] = new JObject())) : RegistryView(machine);
            JProperty key = registry.Properties().FirstOrDefault(p => p.Name.Equals(path, StringComparison.OrdinalIgnoreCase));
            if (key != null)
            {
                return (JObject)key.Value;
            }
            if (!create && !KeysUnder(registry, path).Any())
            {
                throw new ServiceError(NotFound, path);
            }
            registry[path] = new JObject();
            return (JObject)registry[path];
        }

        private static bool WriteValue(JObject machine, JObject request)
        {
            string name = Required(request, "regKeyValueName");
            JToken data = request["writeDataValue"] ?? throw new ServiceError(8008);
            Key(machine, KeyPath(request), true)[name] = new JObject { ["dataType"] = request["requestedDataType"], ["valueData"] = data };
            return true;
        }

        /// <summary>Deletes the machine's own key and its sub-keys.</summary>
        private static bool DeleteKey(JObject machine, string path)
        {
            Key(machine, path, false);
            var registry = (JObject)machine["registry"];
            foreach (JProperty key in registry.Properties().Where(p => p.Name.Equals(path, StringComparison.OrdinalIgnoreCase)
                || p.Name.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                key.Remove();
            }
            return true;
        }

        /// <summary>Each direct sub-key's name, with its values.</summary>
        private static JObject SubKeys(JObject machine, string path)
        {
            Key(machine, path, false);
            var subKeys = new JObject();
            foreach (JProperty key in KeysUnder(RegistryView(machine), path))
            {
                string name = key.Name.Substring(path.Length + 1).Split('\\')[0];
                subKeys[name] = subKeys[name] ?? (key.Name.Length == path.Length + 1 + name.Length ? key.Value.DeepClone() : new JObject());
            }
            return subKeys;
        }

        #endregion

        #region DeviceService

        /// <summary>The devices whose instance id or one of whose hardware ids is the requested id,
        /// of the requested class when one is given.</summary>
        private static List<JObject> Devices(JObject machine, JObject request)
        {
            string deviceId = (string)request["deviceId"];
            string deviceClass = (string)request["deviceClass"];
            if (string.IsNullOrEmpty(deviceId) && string.IsNullOrEmpty(deviceClass))
            {
                throw new ServiceError(ParameterMissing);
            }
            return machine.List("devices").OfType<JObject>().Where(d =>
                (string.IsNullOrEmpty(deviceId) || string.Equals((string)d["instanceId"], deviceId, StringComparison.OrdinalIgnoreCase)
                    || HasHardwareId(d, deviceId))
                && (string.IsNullOrEmpty(deviceClass) || string.Equals((string)d["deviceClass"], deviceClass, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>Whether the device or driver lists the hardware id, ignoring case.</summary>
        private static bool HasHardwareId(JObject entry, string hardwareId)
        {
            return (entry["hardwareIds"] ?? new JArray()).Any(h => string.Equals((string)h, hardwareId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs the command on each device and reports "instance: outcome" lines (for
        /// status, "instance: name" then "Status: n, Problem: n"); resultStatus 2 when no device
        /// matched.</summary>
        private static JObject DeviceResult(List<JObject> devices, Func<JObject, string> command)
        {
            var lines = new JArray();
            foreach (JObject device in devices)
            {
                foreach (string line in $"{device["instanceId"]}: {command(device)}".Split('\n'))
                {
                    lines.Add(line);
                }
            }
            return new JObject { ["resultStatus"] = devices.Count == 0 ? 2 : 0, ["resultStrings"] = lines };
        }

        #endregion

        #region PsdrService

        private static JObject Queue(JObject machine, JObject request)
        {
            string name = Required(request, "printerName");
            return machine.List("printQueues").Find("name", name) ?? throw new ServiceError(NotFound, name);
        }

        private static bool AddPort(JObject machine, string name, string description, string hostAddress)
        {
            if (machine.List("ports").Find("name", name) != null)
            {
                return false;
            }
            machine.List("ports").Add(new JObject { ["name"] = name, ["description"] = description, ["hostAddress"] = hostAddress });
            return true;
        }

        private static bool AddQueue(JObject machine, string name, string portName, string driverName)
        {
            if (machine.List("printQueues").Find("name", name) != null || machine.List("ports").Find("name", portName) == null)
            {
                return false;
            }
            // A queue on a local port the service added is the roam queue.
            bool roam = (bool?)machine.List("ports").Find("name", portName)["addedLocalPort"] == true;
            machine.List("printQueues").Add(new JObject
            {
                ["name"] = name, ["portName"] = portName, ["driverName"] = driverName, ["jobs"] = new JArray(), ["status"] = 0, ["attributes"] = 0,
                ["isDefault"] = false, ["isRoamQueue"] = roam, ["roamQueuePortName"] = roam ? portName : "", ["printerOfflineFixPortName"] = "",
                ["diagonoseAndFixSuccessInfo"] = "", ["diagonoseAndFixRunCountInfo"] = "",
            });
            return true;
        }

        /// <summary>The DriverVer version of an inf file ("DriverVer = 01/02/2024, 1.2.3.4"); empty
        /// when the file or the line is not there.</summary>
        private static string InfDriverVersion(string infPath)
        {
            Match match = File.Exists(HostPath(infPath)) ? Regex.Match(File.ReadAllText(HostPath(infPath)), @"DriverVer\s*=\s*[^,\r\n]*,\s*([\d.]+)", RegexOptions.IgnoreCase) : Match.Empty;
            return match.Success ? match.Groups[1].Value : "";
        }

        /// <summary>A Windows path of this machine as a path of the host.</summary>
        private static string HostPath(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        private static JObject Task(JObject machine, JObject request)
        {
            string uri = Required(request, "taskUri");
            return machine.List("tasks").Find("taskUri", uri) ?? throw new ServiceError(TaskNotFound, uri);
        }

        private static Dictionary<uint, Func<JObject, JObject, JToken>> PsdrCommands()
        {
            var byName = new Dictionary<string, Func<JObject, JObject, JToken>>
            {
                ["SetPrinterInfo"] = (m, r) =>
                {
                    JObject queue = Queue(m, r);
                    switch ((int)r["command"])
                    {
                        case 1: queue["jobs"] = new JArray(); return true;
                        case 2:
                            queue["status"] = (int)queue["status"] & ~PrinterStatusOffline;
                            queue["attributes"] = (int)queue["attributes"] & ~PrinterAttributeWorkOffline;
                            return true;
                        case 3: queue["status"] = (int)queue["status"] & ~PrinterStatusPaused; return true;
                        default: return false;
                    }
                },
                ["CheckAgeOfFirstPrintJobInErrorState"] = (m, r) =>
                {
                    JToken first = Queue(m, r)["jobs"]?.FirstOrDefault();
                    return first != null && ((int)first["status"] & JobStatusError) != 0 && (int)first["ageSeconds"] >= JobErrorAgeLimitSeconds;
                },
                ["CreateTcpIpPort"] = (m, r) => AddPort(m, Required(r, "portName"), "Standard TCP/IP Port", Required(r, "ipAddress")),
                ["GetPrinterInfo"] = (m, r) =>
                {
                    JObject queue = Queue(m, r);
                    return new JObject
                    {
                        ["printerName"] = queue["name"], ["portName"] = queue["portName"], ["driverName"] = queue["driverName"],
                        ["jobs"] = queue["jobs"]?.Count() ?? 0, ["status"] = queue["status"], ["attributes"] = queue["attributes"],
                        ["isRoamQueue"] = queue["isRoamQueue"], ["roamQueuePortName"] = queue["roamQueuePortName"],
                        ["printerOfflineFixPortName"] = queue["printerOfflineFixPortName"],
                        ["diagonoseAndFixSuccessInfo"] = queue["diagonoseAndFixSuccessInfo"],
                        ["diagonoseAndFixRunCountInfo"] = queue["diagonoseAndFixRunCountInfo"],
                    };
                },
                ["SetPrinterPort"] = (m, r) =>
                {
                    JObject queue = Queue(m, r);
                    if (m.List("ports").Find("name", Required(r, "portName")) == null)
                    {
                        return false;
                    }
                    queue["portName"] = r["portName"];
                    return true;
                },
                ["SetPrinterDiagonoseAndFixRunCountInfo"] = (m, r) => { Queue(m, r)["diagonoseAndFixRunCountInfo"] = r["diagonoseAndFixRunCountInfo"]; return true; },
                ["SetPrinterDiagonoseAndFixSuccessInfo"] = (m, r) => { Queue(m, r)["diagonoseAndFixSuccessInfo"] = r["diagonoseAndFixSuccessInfo"]; return true; },
                ["GetPrinterPortsList"] = (m, r) => new JArray(m.List("ports").Select(p => new JObject { ["portName"] = p["name"], ["portDescription"] = p["description"] })),
                ["AddPrinter"] = (m, r) => AddQueue(m, Required(r, "printerName"), Required(r, "portName"), Required(r, "driverName")),
                ["AddLocalPort"] = (m, r) =>
                {
                    bool added = AddPort(m, Required(r, "portName"), "Local Port", "");
                    m.List("ports").Find("name", (string)r["portName"])["addedLocalPort"] = true;
                    return added;
                },
                ["SetDefaultPrinter"] = (m, r) =>
                {
                    JObject queue = Queue(m, r);
                    foreach (JObject other in m.List("printQueues"))
                    {
                        other["isDefault"] = other == queue;
                    }
                    return true;
                },
                ["DeletePrinter"] = (m, r) => m.List("printQueues").Remove(Queue(m, r)),
                ["RemovePrinterDriverPackage"] = (m, r) =>
                {
                    JObject driver = m.List("drivers").Find("name", Required(r, "driverName"));
                    return driver != null && m.List("printQueues").Find("driverName", (string)driver["name"]) == null && m.List("drivers").Remove(driver);
                },
                ["DeletePrinterDriverPackage"] = (m, r) =>
                {
                    List<JObject> packages = m.List("drivers").OfType<JObject>().Where(d => string.Equals((string)d["infPath"], Required(r, "driverInfPath"), StringComparison.OrdinalIgnoreCase)).ToList();
                    packages.ForEach(d => d.Remove());
                    return packages.Count > 0;
                },
                ["InstallDXPForSmartDriver"] = (m, r) =>
                {
                    string path = Required(r, "metadataSourcePath");
                    if (!File.Exists(HostPath(path)) && !Directory.Exists(HostPath(path)))
                    {
                        return false;
                    }
                    m.List("deviceMetadata").Add(path);
                    return true;
                },
                ["GetPrinterDriverInfo"] = (m, r) =>
                {
                    JObject driver = m.List("drivers").Find("name", (string)Queue(m, r)["driverName"]);
                    return new JObject { ["driverVersion"] = driver?["version"], ["driverInfPath"] = driver?["infPath"] };
                },
                ["AddIPV6DetailsToRoutingTable"] = (m, r) => { m.List("ipv6Routes").Add(Required(r, "netshCommand")); return true; },
                ["IsIPV6AlreadyExistinginRoutingTable"] = (m, r) => m.List("ipv6Routes").Any(c => string.Equals((string)c, Required(r, "netshCommand"), StringComparison.OrdinalIgnoreCase)),
                ["PushPrinterFirmwareUpdate"] = (m, r) => m.List("ports").Find("name", Required(r, "portName")) != null && File.Exists(HostPath(Required(r, "fwUpdateFile"))) ? 0 : 1,
                ["FtpDownloadFile"] = (m, r) =>
                {
                    try
                    {
                        using (var client = new WebClient())
                        {
                            client.DownloadFile(Required(r, "ftpUrl"), HostPath(Required(r, "saveFileLocation")));
                        }
                        return true;
                    }
                    catch (WebException)
                    {
                        return false;
                    }
                },
                ["TriggerDriverUpdate"] = (m, r) =>
                {
                    // The queue of the device gets the driver the machine offers for its hardware id.
                    JObject device = m.List("devices").Find("instanceId", Required(r, "deviceInstanceId"));
                    JObject driver = m.List("drivers").OfType<JObject>().FirstOrDefault(d => HasHardwareId(d, Required(r, "deviceHWId")));
                    JObject queue = m.List("printQueues").Find("deviceInstanceId", (string)r["deviceInstanceId"]);
                    if (device == null || driver == null || queue == null)
                    {
                        return false;
                    }
                    queue["driverName"] = driver["name"];
                    return true;
                },
                ["InstallPrinter"] = (m, r) =>
                {
                    // The printer named by its UUID, else by its IP address.
                    JObject device = string.IsNullOrEmpty((string)r["uuid"]) ? m.List("wsdDevices").Find("ipAddress", Required(r, "ipAddress"))
                        : m.List("wsdDevices").Find("uuid", (string)r["uuid"]);
                    if (device == null)
                    {
                        return "";
                    }
                    string port = "WSD-" + device["uuid"];
                    AddPort(m, port, "WSD Port", (string)device["ipAddress"]);
                    return AddQueue(m, (string)device["modelName"], port, (string)device["driverName"]) ? (string)device["modelName"] : "";
                },
                ["GetPrinterDetails"] = (m, r) =>
                {
                    JObject device = m.List("wsdDevices").Find("serialNumber", Required(r, "serialNumber"));
                    return device == null ? null : new JObject
                    {
                        ["UUId"] = device["uuid"], ["printerName"] = device["modelName"], ["modelNumber"] = device["modelNumber"],
                        // Function discovery gives the device's WSD address as a URL.
                        ["SerialNumber"] = device["serialNumber"], ["ipAddress"] = $"http://{device["ipAddress"]}:3911/{device["uuid"]}",
                    };
                },
                ["CreateOrUpdateTask"] = (m, r) =>
                {
                    JObject task = m.List("tasks").Find("taskUri", Required(r, "taskUri"));
                    var updated = (JObject)r.DeepClone();
                    updated["TaskRegisteredTime"] = task?["TaskRegisteredTime"] ?? DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    updated["registeredByService"] = true;
                    updated["LastRunTime"] = task?["LastRunTime"] ?? "";
                    task?.Remove();
                    m.List("tasks").Add(updated);
                    return true;
                },
                ["UnRegisterScheduledTask"] = (m, r) => m.List("tasks").Remove(Task(m, r)),
                ["DeleteTaskFolder"] = (m, r) =>
                {
                    string folder = Required(r, "taskFolderHierarchy") + "\\";
                    m.List("tasks").OfType<JObject>().Where(t => ((string)t["taskUri"]).StartsWith(folder, StringComparison.OrdinalIgnoreCase)).ToList().ForEach(t => t.Remove());
                    return true;
                },
                ["GetTaskProperties"] = (m, r) =>
                {
                    JObject task = Task(m, r);
                    return new JObject { ["LastRunTime"] = task["LastRunTime"], ["TaskRegisteredTime"] = task["TaskRegisteredTime"] };
                },
                ["IsAppInstalled"] = (m, r) => m.List("installedApps").Any(a => string.Equals((string)a, Required(r, "appFamilyName"), StringComparison.OrdinalIgnoreCase)),
                ["UnInstallNTServiceAndMonitor"] = (m, r) =>
                {
                    // The service goes, with every task it registered.
                    m.List("services").Find("name", (string)m["elevatedService"]?["name"])?.Remove();
                    m.List("tasks").OfType<JObject>().Where(t => (bool?)t["registeredByService"] == true).ToList().ForEach(t => t.Remove());
                    return true;
                },
                ["GetWMIPropertyValue"] = (m, r) => (string)m["wmi"]?[Required(r, "wmiQuery")]?[Required(r, "propertyValue")] ?? "",
                ["AddPrinterDriverPackage"] = (m, r) =>
                {
                    string inf = Required(r, "sourceInfFileName");
                    if (!File.Exists(HostPath(inf)))
                    {
                        return false;
                    }
                    m.List("drivers").Find("name", Required(r, "driverName"))?.Remove();
                    m.List("drivers").Add(new JObject { ["name"] = r["driverName"], ["infPath"] = inf, ["version"] = InfDriverVersion(inf), ["architecture"] = r["osArchitecture"] });
                    return true;
                },
            };
            // Functions only ExecuteRunCommandFunction reaches.
            byName["GetWirelessPassphrase"] = (m, r) => (string)m["wifi"]?["passphrase"] ?? "";
            byName["ExecuteRunCommandFunction"] = (m, r) =>
            {
                string name = Required(r, "functionName");
                Func<JObject, JObject, JToken> function;
                if (!byName.TryGetValue(name, out function))
                {
                    throw new ServiceError(FunctionNotFound, name);
                }
                JToken result = function(m, JObject.Parse((string)r["parameters"] ?? "{}"));
                return result?.Type == JTokenType.String ? result : result?.ToString(Newtonsoft.Json.Formatting.None);
            };

            // The command codes PsdrHelper sends, in its order.
            string[] codes =
            {
                "SetPrinterInfo", "CheckAgeOfFirstPrintJobInErrorState", "CreateTcpIpPort", "GetPrinterInfo", "SetPrinterPort",
                "SetPrinterDiagonoseAndFixRunCountInfo", "SetPrinterDiagonoseAndFixSuccessInfo", "GetPrinterPortsList", "AddPrinter",
                "AddLocalPort", "SetDefaultPrinter", "ExecuteRunCommandFunction", "DeletePrinter", "RemovePrinterDriverPackage",
                "DeletePrinterDriverPackage", "InstallDXPForSmartDriver", "GetPrinterDriverInfo", "AddIPV6DetailsToRoutingTable",
                "IsIPV6AlreadyExistinginRoutingTable", "PushPrinterFirmwareUpdate", "FtpDownloadFile", "TriggerDriverUpdate",
                "InstallPrinter", "GetPrinterDetails", "CreateOrUpdateTask", "UnRegisterScheduledTask", "DeleteTaskFolder",
                "GetTaskProperties", "IsAppInstalled", "UnInstallNTServiceAndMonitor", "GetWMIPropertyValue", "AddPrinterDriverPackage",
            };
            return codes.Select((name, i) => new { code = (uint)i + 1, function = byName[name] }).ToDictionary(c => c.code, c => c.function);
        }

        #endregion
    }
}
