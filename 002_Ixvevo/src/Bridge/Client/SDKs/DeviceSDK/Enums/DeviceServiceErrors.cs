/*
 * Defines the device service's numeric error codes and the message text for each one, deriving
 * every code from a small index through ErrorParser.ServiceApplicationErrorCode. ErrorMessages is
 * the lookup that the error helpers and request validation are built from, so any new code needs
 * both a field here and a matching entry in that dictionary.
 */
using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK.Enums
{
    public sealed class DeviceServiceErrors
    {
        public DeviceServiceErrors()
        {
        }

        /// <summary>
        /// HpHsaSuccess has no entry in ErrorMessages, so reading it from that dictionary's indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static int HpHsaSuccess = ErrorParser.ServiceApplicationErrorCode(0);

        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode(1);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode(2);
        public static int ParameterMissingError = ErrorParser.ServiceApplicationErrorCode(3);
        public static int InvalidDeviceClassError = ErrorParser.ServiceApplicationErrorCode(4);
        public static int NoClassGuidWasFoundError = ErrorParser.ServiceApplicationErrorCode(5);
        public static int InvalidHandleToDeviceInformationSetError = ErrorParser.ServiceApplicationErrorCode(6);
        public static int CannotGetInformationAssociatedWithDeviceInformationSetError = ErrorParser.ServiceApplicationErrorCode(7);

        /// <summary>
        /// Static initializers run in text order, so this must stay below the code fields, or every
        /// key would read as 0. Indexer-style entries overwrite rather than throw, so two codes
        /// that came out equal would quietly keep only the later message.
        /// </summary>
        public static Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            [FunctionNotFoundError] = "function is not supported",
            [InternalError] = "internal service error",
            [ParameterMissingError] = "device id or device setup class must be specified",
            [InvalidDeviceClassError] = "invalid device setup class was specified",
            [NoClassGuidWasFoundError] = "device setup class GUID was not found",
            [InvalidHandleToDeviceInformationSetError] = "invalid handle to a device information set was returned",
            [CannotGetInformationAssociatedWithDeviceInformationSetError] = "Cannot get information associated with device information set",
        };
    }
}
