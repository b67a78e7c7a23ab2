using System;
using System.Diagnostics.Tracing;
using System.Threading.Tasks;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client.Utils
{
    /// <summary>
    /// Runs capability commands on the elevated service. A reply is {"result": …} on success and
    /// {"errorCode": n, "errorParams": […]} on failure.
    /// </summary>
    public static class RpcClientUtil
    {
        /// <summary>
        /// Sends the command and converts the reply's result to T. A reply with an error code, or a
        /// failed call, throws the exception utilHelper builds from its error table.
        /// </summary>
        public static async Task<T> RunCustomCapabilityCommandAsync<T>(RpcClient client, UtilHelper utilHelper, IHsaEventSource logger,
            string capabilityName, string requestJson, uint commandCode)
        {
            string methodName = capabilityName + "." + commandCode;
            logger.Message(EventLevel.Verbose, methodName, requestJson);
            JObject reply;
            try
            {
                reply = JObject.Parse(await client.SendCommandAsync(capabilityName, commandCode, requestJson));
            }
            catch (Exception e)
            {
                throw utilHelper.GenerateException(methodName, e.Message, e);
            }

            int errorCode = reply.Value<int?>("errorCode") ?? 0;
            if (errorCode != 0)
            {
                object[] errorParams = reply["errorParams"]?.ToObject<object[]>() ?? new object[0];
                throw utilHelper.GenerateException(methodName, utilHelper.ErrorHelper.GetErrorMessage(errorCode, errorParams), null, errorCode);
            }
            logger.Message(EventLevel.Verbose, methodName, reply.ToString(Newtonsoft.Json.Formatting.None));
            return reply["result"].ToObject<T>();
        }
    }
}
