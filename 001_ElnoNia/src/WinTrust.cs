using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace ElnoNia

{
    #region "Embedded Signature Classes"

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
