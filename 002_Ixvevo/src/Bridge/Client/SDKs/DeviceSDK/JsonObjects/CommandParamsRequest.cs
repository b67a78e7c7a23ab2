/*
 * Packs a device id and a device setup class into the JSON request body for the device service,
 * using camel-case keys. The constructor turns empty strings into null and refuses a request where
 * both values end up null.
 */
using Ixvevo.Bridge.Client.SDKs.DeviceSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK.JsonObjects
{
    public sealed class CommandParamsRequest
    {
        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "deviceClass")]
        public string DeviceClass { get; set; }

        public CommandParamsRequest(string deviceId, string deviceClass)
        {
            string functionName = "CommandParamsRequest";

            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, DeviceServiceErrors.ErrorMessages);

            // Empty and null are treated alike, so the JSON carries null rather than "". For
            // example, ("", "Ports") gives DeviceId null and DeviceClass "Ports".
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = null;
            }

            if (string.IsNullOrEmpty(deviceClass))
            {
                deviceClass = null;
            }

            // At least one value must be set. Otherwise construction fails with
            // ParameterMissingError at Warning level, before any JSON can be built.
            if (deviceId == null && deviceClass == null)
            {
                throw utilHelper.GenerateException(functionName, DeviceServiceErrors.ErrorMessages[DeviceServiceErrors.ParameterMissingError],
                     null, DeviceServiceErrors.ParameterMissingError, EventLevel.Warning);
            }

            this.DeviceId = deviceId;
            this.DeviceClass = deviceClass;
        }
    }
}
