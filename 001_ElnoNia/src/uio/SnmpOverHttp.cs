using System;
using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using UnifiedIODotNET;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace ElnoNia.uio
{
    class CommonWebResponse

    {
        internal int StatusCode { get; set; }
        internal string ContentType { get; set; }
        internal byte[] Content { get; set; }
    }

    static class HttpWebRequestExtensions
    {
        internal static CommonWebResponse GetCommonResponse(this HttpWebRequest request)
        {
            using (var httpWebResponse = (HttpWebResponse)request.GetResponse())
            using (var responseStream = httpWebResponse.GetResponseStream())
            using (var reader = new BinaryReader(responseStream))
            {
                byte[] content;
                if (httpWebResponse.ContentLength >= 0)
                {
                    content = reader.ReadBytes((int)httpWebResponse.ContentLength);
                }
                else
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        responseStream.CopyTo(memoryStream);
                        content = memoryStream.ToArray();
                    }
                }
                return new CommonWebResponse
                {
                    StatusCode = (int)httpWebResponse.StatusCode,
                    ContentType = httpWebResponse.ContentType,
                    Content = content
                };
            }
        }

        internal static void ApplyBytes(this HttpWebRequest request,byte[] bytes)
        {
            if (bytes == null)
            {
                return;
            }
            request.ContentLength = bytes.Length;
            using (var requestStream = request.GetRequestStream())
            using (var writer = new BinaryWriter(requestStream))
            {
                writer.Write(bytes, 0, bytes.Length);
                writer.Flush();
            }
        }
    }

    static class RequestMessageFactory
    {
        internal static GetRequestMessage CreateV2GetRequest(this List<Variable> variables)
        {
            var readCommunity = new OctetString(DeviceConfig.SNMP_V1V2C_READ);
            var message = new GetRequestMessage(
                RandomNumberFactory.GenerateBetween0And65535(),
                VersionCode.V2,
                readCommunity,
                variables);
            return message;
        }

        internal static SetRequestMessage CreateV2SetRequest(this List<Variable> variables)
        {
            var readCommunity = new OctetString(DeviceConfig.SNMP_V1V2C_READ);
            var message = new SetRequestMessage(
                RandomNumberFactory.GenerateBetween0And65535(),
                VersionCode.V2,
                readCommunity,
                variables);
            return message;
        }
    }

    static class RandomNumberFactory
    {
        private static readonly Random random = new Random();

        internal static int GenerateBetween0And65535()
        {
            lock (random)
            {
                return random.Next(0, 65536);
            }
        }

    }

    internal static class SnmpSpecificExtensions
    {
        internal static void ApplySnmpMessage(this HTTPRequest request, ISnmpMessage message)
        {
            byte[] bytes = message.ToBytes();
            request.SetContent(bytes);
        }

        internal static void ApplySnmpMessage(this HttpWebRequest request, ISnmpMessage message)
        {
            byte[] bytes = message.ToBytes();
            request.ApplyBytes(bytes);
        }

        internal static ISnmpMessage[] ToSnmpMessages(this IEnumerable<byte> bytes)
        {
            var users = new UserRegistry();
            return MessageFactory.ParseMessages(bytes.ToArray(), users).ToArray();
        }
    }

    static class DeviceConfig
    {
        internal static bool USE_HTTPS = true;
        internal static bool IGNORE_CERTIFICATE_VALIDATION = true;
        internal static string SNMP_V1V2C_READ = "public";
    }

    static class UriFactory
    {
        internal static Uri Create(bool useHttps, string host, int port, string pathAndQuery)
        {
            var stringBuilder = new StringBuilder();
            if (useHttps)
            {
                stringBuilder.Append("https://");
            }
            else
            {
                stringBuilder.Append("http://");
            }
            stringBuilder.Append(host);
            if (
                (useHttps && port != 443) ||
                (!useHttps && port != 80))
            {
                stringBuilder.Append(":");
                stringBuilder.Append(port);
            }
            if (!pathAndQuery.StartsWith("/"))
            {
                stringBuilder.Append("/");
            }
            stringBuilder.Append(pathAndQuery);
            return new Uri(stringBuilder.ToString());
        }
    }
}
