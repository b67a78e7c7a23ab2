// Stand-in for the RPC client library that reaches the elevated Windows service's endpoint.
// That service cannot run here; its stand-in (ElevatedService/StandInService.cs) runs in this
// process, so a call to the endpoint is a call to it.
using System.Threading.Tasks;
using ElevatedService;

namespace RpcClientV2
{
    /// <summary>A connection to one endpoint of the elevated service.</summary>
    public sealed class RpcConnection
    {
        private RpcConnection(string endpointName)
        {
            EndpointName = endpointName;
        }

        public string EndpointName { get; }

        /// <summary>The service's version, from the stand-in machine.</summary>
        public string ServerVersion
        {
            get { return StandInService.Version; }
        }

        public static RpcConnection Connect(string endpointName)
        {
            return new RpcConnection(endpointName);
        }

        /// <summary>Sends one command of a capability; the reply is the service's JSON.</summary>
        public Task<string> InvokeAsync(string capabilityName, uint commandCode, string requestJson)
        {
            return Task.Run(() => StandInService.Handle(capabilityName, commandCode, requestJson));
        }
    }
}
