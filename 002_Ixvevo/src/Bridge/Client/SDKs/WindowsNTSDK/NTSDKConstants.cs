/*
 * Holds the JSON member names shared by the Windows service request classes. Editing one changes
 * the wire name in every request that references it.
 */
using System.Diagnostics.Tracing;
using Ixvevo.Bridge.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Ixvevo.Bridge.Logging;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK
{
    public class NTSDKConstants
    {
        public const string ResultJsonName = "result";
        public const string ServiceNameJsonName = "serviceName";
        /// <summary>
        /// Among the request classes shown, only SetServiceStartupTypeRequest uses this name.
        /// </summary>
        public const string ServiceStartupTypeJsonName = "serviceStartupType";
    }
}
