/*
 * Synchronous wrappers over the asynchronous Windows registry helper for reading string,
 * multi-string and subkey data, checking that a key path exists, and writing DWORD or string
 * values. Each method logs its arguments, runs the helper call through Task.Run, blocks on Wait,
 * then logs and returns the result. The methods share no state and can be called in any order.
 */
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    public class RegistryUtil
    {

        /// <summary>
        /// Converts whatever DataValue the helper returns to a string with Convert.ChangeType, so a
        /// numeric value such as 1 comes back as "1" and a null value comes back as null.
        /// </summary>
        public static String GetRegistryValue(String keyPath, String Key)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, Key={Key}");

            string ResultStr = "";
            // Task.Run puts the async read on a thread-pool thread, so the blocking Wait does not
            // rely on the caller's synchronization context; a failure in the helper surfaces from
            // Wait as an AggregateException.
            Task<Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects.RegistryValueResult> t = Task.Run(async () => await WindowsRegistryHelper.ReadRegistryValueAsync(keyPath, Key, false));
            t.Wait();
            ResultStr = (String)Convert.ChangeType(t.Result.DataValue, typeof(String));
            LoggerUtil.LogExit($"ResultStr={ResultStr}");
            return ResultStr;
        }

        /// <summary>
        /// Only the subkey names are returned: the dictionary keys are copied into a new list in
        /// enumeration order, and the values are discarded.
        /// </summary>
        public static List<string> GetRegistrySubKeys(string keyPath)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}");

            Task<System.Collections.Generic.Dictionary<String, object>> t = Task.Run(async () => await WindowsRegistryHelper.ReadRegistrySubKeysAsync(keyPath));
            t.Wait();

            List<string> subKeys = new List<string>(t.Result.Keys);

            LoggerUtil.LogExit(' ');
            return subKeys;
        }

        /// <summary>
        /// Returns null unless the value's type is REG_MULTI_SZ, so callers must null-check the
        /// result before using it.
        /// </summary>
        public static List<string> GetRegistryValueMultiString(string keyPath, string Key)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, Key={Key}");
            List<string> multiString = null;

            Task<RegistryValueResult> t = Task.Run(async () => await WindowsRegistryHelper.ReadRegistryValueAsync(keyPath, Key, false));
            t.Wait();

            RegistryValueResult result = t.Result;

            if (RegistryValueDataTypes.REG_MULTI_SZ == result.DataType)
            {
                // A multi-string value arrives as a JSON array, and ToObject turns it into a plain
                // string list.
                multiString = (result.DataValue as JArray).ToObject<List<string>>();
            }

            LoggerUtil.LogExit($"multiString = {multiString}");
            return multiString;
        }

        public static bool CheckRegistryKeyPathExists(string keyPath)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}");

            bool keyPathExists = false;

            Task<bool> t = Task.Run(async () => await WindowsRegistryHelper.CheckKeyPathExistsAsync(keyPath));
            t.Wait();

            keyPathExists = t.Result;

            LoggerUtil.LogExit($"keyPathExists={keyPathExists}");
            return keyPathExists;
        }

        /// <summary>
        /// The int is written as REG_DWORD, and the helper's success flag is passed back unchanged.
        /// </summary>
        public static bool SetDWordRegistryValue(string keyPath, string keyValueName, int keyValue)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, keyValueName={keyValueName}, keyValue={keyValue}");

            bool result = false;

            Task<bool> t = Task.Run(async () => await WindowsRegistryHelper.WriteRegistryValueAsync(keyPath, keyValueName, RegistryValueDataTypes.REG_DWORD, keyValue));
            t.Wait();

            result = t.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Same flow as the DWORD writer, but the value is stored as REG_SZ.
        /// </summary>
        public static bool SetStringRegistryValue(string keyPath, string keyValueName, string keyValue)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, keyValueName={keyValueName}, keyValue={keyValue}");

            bool result = false;

            Task<bool> t = Task.Run(async () => await WindowsRegistryHelper.WriteRegistryValueAsync(keyPath, keyValueName, RegistryValueDataTypes.REG_SZ, keyValue));
            t.Wait();

            result = t.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }
    }
}
