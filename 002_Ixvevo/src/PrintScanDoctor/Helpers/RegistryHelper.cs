using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Class to perform operations related to registry
    /// </summary>
    internal static class RegistryHelper
    {
        /// <summary>
        /// This method would set the user type value in the registry
        /// </summary>
        /// <param name="userType">User Type</param>
        /// <returns>True if set was successful, false otherwise</returns>
        internal static bool SetUserTypeRegistryValue(UserType userType)
        {
            bool didSet = false;
            try
            {
                //we store an 'int' in the DWORD variable to indicate the corresponding user type.
                int userTypeVal = (int)userType;
                // The value is stored as the enum's integer, so renumbering UserType members
                // changes the meaning of values already written.
                didSet = RegistryUtil.SetDWordRegistryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\HPPrintScanDoctor",
                                                        "UserType",
                                                        userTypeVal);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return didSet;
        }

        /// <summary>
        /// This method would retrieve the stored user type value from registry
        /// </summary>
        /// <param name="response">Response object updated with the result</param>
        internal static void GetUserTypeRegistryValue(PsdrUserTypeResponse response)
        {
            try
            {
                if (RegistryUtil.CheckRegistryKeyPathExists("HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\HPPrintScanDoctor"))
                {
                    try
                    {
                        string userTypeStr = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\HPPrintScanDoctor",
                            "UserType");
                        // The value is read back as a string and converted. A missing or
                        // non-numeric value throws and is reported as a missing key. The cast does
                        // not check that the number is a defined UserType member.
                        response?.UpdateResponse(PsdrGetUserTypeResult.Success,
                            (UserType)(Convert.ToInt32(userTypeStr)));
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        // Any read or parse failure is reported as a missing value, not as a
                        // general error.
                        response?.UpdateResponse(PsdrGetUserTypeResult.RegistryKeyDoesNotExist);
                    }
                }
                else
                {
                    response?.UpdateResponse(PsdrGetUserTypeResult.RegistryKeyPathDoesNotExist);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response?.UpdateResponse(ex);
            }
        }

        /// <summary>
        /// This method would set the value of run count parameter to registry
        /// </summary>
        /// <param name="PerformICCChecRunCount">performICCRunCount value</param>
        /// <param name="printQueueName">Name of the print queue</param>
        /// <returns>True if set was successful, false otherwise</returns>
        internal static bool SetRunCountRegistryValueOfPerformICCCheck(int PerformICCChecRunCount, string printQueueName)
        {
            bool didSet = false;
            try
            {
                // Stored as "count#date" with the local date, for example 3 on 5 March 2024 gives
                // "3#05/03/2024". The reader below splits on '#', so neither part may contain one.
                string keyValue = PerformICCChecRunCount + "#" + DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // The path has a doubled backslash before the queue name, and the reader uses the
                // identical path, so writer and reader must change together.
                didSet = RegistryUtil.SetStringRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\\\" + printQueueName + "\\DSDriver",
                                                         "PerformICCCheckRunCount",
                                                         keyValue);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return didSet;
        }

        /// <summary>
        /// This method would retrieve the value of runcount and date from registry
        /// </summary>
        /// <param name="response">Response object updated with the result</param>
        /// <param name="printQueueName">Name of the print queue</param>
        internal static void GetRunCountRegistryValueForPerformICCCheck(PsdrPerformICCCheckResponse response, string printQueueName)
        {
            try
            {
                if (RegistryUtil.CheckRegistryKeyPathExists("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\\\" + printQueueName + "\\DSDriver"))
                {
                    try
                    {
                        string remotekeyValue = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\\\" + printQueueName + "\\DSDriver",
                                                                            "PerformICCCheckRunCount");
                        // A value without '#' makes index 1 throw, and a non-numeric count makes
                        // the parse throw. Both are reported as a missing value.
                        int remoteRunCount = int.Parse(remotekeyValue.Split('#')[0]);
                        // The date is returned as the stored text, "dd/MM/yyyy", without parsing.
                        string remoteRunCountDate = remotekeyValue.Split('#')[1];
                        response?.UpdateResponse(PsdrPerformICCCheckRunCountResult.Success, Convert.ToInt32(remoteRunCount), remoteRunCountDate);
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        response?.UpdateResponse(PsdrPerformICCCheckRunCountResult.RegistryKeyDoesNotExist);
                    }
                }
                else
                {
                    response?.UpdateResponse(PsdrPerformICCCheckRunCountResult.RegistryKeyPathDoesNotExist);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response?.UpdateResponse(ex);
            }
        }
    }
}
