using System.Threading.Tasks;
using RpcClientV2;

namespace Ixvevo.Bridge.Client.Utils
{
    /// <summary>
    /// Name and version of the service behind an RPC endpoint.
    /// </summary>
    public class ServerInfo
    {
        public string EndpointName { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// A client of one RPC endpoint of the elevated service; every helper of the same endpoint
    /// shares one.
    /// </summary>
    public class RpcClient
    {
        private readonly RpcConnection connection;

        private RpcClient(RpcConnection connection)
        {
            this.connection = connection;
        }

        public static RpcClient GetClientForEndpoint(string endpointName)
        {
            return new RpcClient(RpcConnection.Connect(endpointName));
        }

        /// <summary>
        /// The endpoint's name and the service's version.
        /// </summary>
        public ServerInfo RpcServerInfo
        {
            get
            {
                return new ServerInfo { EndpointName = connection.EndpointName, Version = connection.ServerVersion };
            }
        }

        /// <summary>
        /// Sends one command of a capability with its JSON request; returns the service's JSON
        /// reply.
        /// </summary>
        internal Task<string> SendCommandAsync(string capabilityName, uint commandCode, string requestJson)
        {
            return connection.InvokeAsync(capabilityName, commandCode, requestJson);
        }
    }
}
