using Newtonsoft.Json.Linq;
using System;
using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using UnifiedIODotNET;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using ElnoNia.uio;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using Newtonsoft.Json;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Net.Http;

namespace ElnoNia

{
    #region "Embeded Signature Classes"

    // WINTRUST_FILE_INFO: the file whose embedded signature WinVerifyTrust checks.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo
    {
        // size of the structure
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustFileInfo));
        // path of the file being checked
        private IntPtr pszFilePath;
        // optional, an open handle to the file
        private IntPtr hFile = IntPtr.Zero;
        // optional, the subject type of the file
        private IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(String _filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemUni(_filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }

    enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }

    enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        WholeChain = 1
    }

    enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5
    }

    enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        Verify = 1,
        Close = 2
    }

    [Flags]
    enum WinTrustDataProvFlags : uint
    {
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040
    }

    enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1
    }

    // The HRESULT WinVerifyTrust returns; anything but Success means the file is not trusted.
    enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800b0001,
        ActionUnknown = 0x800b0002,
        SubjectFormUnknown = 0x800b0003,
        SubjectNotTrusted = 0x800b0004,
        FileNotSigned = 0x800B0100
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData
    {
        #region "Member Variables"
        // size of the structure
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustData));
        // address of policy callback data (user defined)
        private IntPtr PolicyCallbackData = IntPtr.Zero;
        // address of SIP client data (user defined)
        private IntPtr SIPClientData = IntPtr.Zero;
        // define which user interface is shown
        private WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
        // define how the certificate revocation check is made
        private WinTrustDataRevocationChecks RevocationChecks;
        // define if WVT is just checking a file, or an entire catalog
        private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
        // pointer to the file being checked
        private IntPtr FileInfoPtr;
        // state of the trust verification
        private WinTrustDataStateAction StateAction;
        // optional. address of a state data structure
        private IntPtr StateData = IntPtr.Zero;
        // optional. address of URL to be checked
        private String URLReference = null;
        // determines what kind of verifications to do
        private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckNone;
        // always 0
        private WinTrustDataUIContext UIContext;
        #endregion "Member Variables"
        #region "Constructors"
        public WinTrustData(WinTrustFileInfo _fileInfo)
        {
            // allocate memory and copy the structure over
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(_fileInfo, FileInfoPtr, false);
        }
        #endregion "Constructors"
        #region "Destructors"
        public void Dispose()
        {
            if (FileInfoPtr != IntPtr.Zero)
            {
                // free the memory pointed to by FileInfoPtr
                Marshal.FreeCoTaskMem(FileInfoPtr);
                FileInfoPtr = IntPtr.Zero;
            }
        }
        #endregion "Destructors"
    }

    public sealed class WinTrust
    {
        #region "Private Constants"
        // GUID of the action to perform	
        const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
        #endregion "Private Constants"
        #region "Private Attributes"
        // INVALID_HANDLE_VALUE is documented to be -1, no idea why it isn't in .NET
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        // used for locking since we are multhreaded
        private static readonly object _locker = new object();
        #endregion "Private Attributes"
       
        #region "Function Declarations"
        [DllImport("wintrust.dll",
             ExactSpelling = true,
             SetLastError = false,
             CharSet = CharSet.Unicode)]
        static extern WinVerifyTrustResult WinVerifyTrust(
            [In] IntPtr hwnd,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            [In] WinTrustData pWVTData);
        #endregion "Function Declarations"
        #region "Primary Function"

        /// <summary>
        /// Called by VerifySignature, Verifies the embedded signature of a file.
        /// </summary>
        /// <param name="fileName">
        /// Filename with absolute path.
        /// </param>
        /// <returns>
        /// true if all validations are okay, otherwise false.
        /// </returns>
        /// <example>
        /// Sample call to method:<br/>
        /// <code>
        /// WinTrust.VerifyEmbeddedSignature ( _filename );
        /// </code>
        /// </example>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            WinTrustFileInfo myWinTrustFileInfo = null;
            WinTrustData myWinTrustData = null;

            try
            {
                // Initialize the WinTrustFileInfo structure.
                myWinTrustFileInfo = new WinTrustFileInfo(fileName);
                myWinTrustData = new WinTrustData(myWinTrustFileInfo);
                // Check if the file is signed
                return WinTrust.WinVerifyTrust(
                    INVALID_HANDLE_VALUE,
                    new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2),
                    myWinTrustData) == WinVerifyTrustResult.Success;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (myWinTrustFileInfo != null)
                    myWinTrustFileInfo.Dispose();
                if (myWinTrustData != null)
                    myWinTrustData.Dispose();
            }
        }
        #endregion "Primary Function"
        #region "Constructors"
        /// <summary>
        /// Default private constructor to block anyone from creating instances.
        /// </summary>
        private WinTrust()
        { }
        #endregion "Constructors"
        #region "Public Methods"
        /// <summary>
        /// Verifies the signature of a file, 
        /// can determine if it is the vendor's signature.
        /// </summary>
        /// <param name="fileName">
        /// Filename with absolute path.
        /// </param>
        /// <returns>
        /// true if all validations are okay.
        /// </returns>
        /// <example>
        /// Sample call to method:<br/>
        /// <code>
        /// WinTrust.VerifyHPSignature( _filename );
        /// </code>
        /// </example>
        public static bool VerifyHPSignature(string fileName)
        {
            lock (_locker)
            {

                FileStream file = null;

                try
                {

                    if (File.Exists(fileName))
                    {
                        file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    if (!VerifyEmbeddedSignature(fileName))
                    {
                        return (false);
                    }

                    X509Certificate x509cert = X509Certificate.CreateFromSignedFile(fileName);
                    string subj = x509cert.Subject;
                    if (subj.ToLowerInvariant().Contains("o=hewlett-packard") ||
                        subj.ToLowerInvariant().Contains("cn=hewlett packard") ||
                        (subj.ToLowerInvariant().Contains("o=hp inc.,") && subj.ToLowerInvariant().Contains("cn=hp inc.,")) ||
                        (subj.ToLowerInvariant().Contains("o=hp inc,") && subj.ToLowerInvariant().Contains("cn=hp inc,")))
                    {
                        return true;
                    }
                    return false;

                }
                catch (CryptographicException)
                {
                    return false;
                }

                catch (Exception)
                {

                    return false;
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Verifies the signature of a file, 
        /// can determine if it is the vendor's or a Microsoft signature.
        /// </summary>
        /// <param name="fileName">
        /// Filename with absolute path.
        /// </param>
        /// <returns>
        /// true if all validations are okay.
        /// </returns>
        /// <example>
        /// Sample call to method:<br/>
        /// <code>
        /// WinTrust.VerifySignature( _filename );
        /// </code>
        /// </example>
        public static bool VerifySignature(string fileName)
        {
            lock (_locker)
            {

                FileStream file = null;

                try
                {

                    if (File.Exists(fileName))
                    {
                        file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    if (!VerifyEmbeddedSignature(fileName))
                    {
                        return (false);
                    }

                    X509Certificate x509cert = X509Certificate.CreateFromSignedFile(fileName);

                    string subj = x509cert.Subject;
                    if (subj.ToLowerInvariant().Contains("o=hewlett-packard") ||
                        subj.ToLowerInvariant().Contains("cn=hewlett packard") ||
                        (subj.ToLowerInvariant().Contains("o=hp inc.,") && subj.ToLowerInvariant().Contains("cn=hp inc.,")) ||
                        (subj.ToLowerInvariant().Contains("o=hp inc,") && subj.ToLowerInvariant().Contains("cn=hp inc,")) ||
                        (subj.ToLowerInvariant().Contains("o=microsoft corporation") && subj.ToLowerInvariant().Contains("cn=microsoft corporation")))
                    {
                        return true;
                    }
                    return false;

                }
                catch (CryptographicException)
                {
                    return false;
                }

                catch
                {
                    return false;
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }
        }


        #endregion "Public Methods"
    }

    #endregion
}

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
