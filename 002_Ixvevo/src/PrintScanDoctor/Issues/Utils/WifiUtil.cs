using System;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// The Wi-Fi network the machine is on, through the elevated service: its category is the
    /// Category value of its network list profile (0 public, 1 private, 2 domain), and its
    /// passphrase comes from the service function GetWirelessPassphrase.
    /// </summary>
    internal static class WifiUtil
    {
        private const string NetworkProfilesKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\NetworkList\\Profiles";
        private const string WirelessNameType = "71";

        private static readonly PsdrWifiNetworkCategory[] categories =
        {
            PsdrWifiNetworkCategory.Public, PsdrWifiNetworkCategory.Private, PsdrWifiNetworkCategory.Domain
        };

        /// <summary>Unknown when the machine has no Wi-Fi profile.</summary>
        internal static void GetWifiNetworkCategory(PsdrGetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry();
            string profileKeyPath = GetWifiProfileKeyPath();
            response.Category = profileKeyPath == null
                ? PsdrWifiNetworkCategory.Unknown
                : categories[Convert.ToInt32(RegistryUtil.GetRegistryValue(profileKeyPath, "Category"))];
            response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.Success, "");
            LoggerUtil.LogExit($"Category={response.Category}");
        }

        internal static void SetWifiNetworkCategory(PsdrWifiNetworkCategory category, PsdrSetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry($"category={category}");
            string profileKeyPath = GetWifiProfileKeyPath();
            if (profileKeyPath != null && RegistryUtil.SetDWordRegistryValue(profileKeyPath, "Category", Array.IndexOf(categories, category)))
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.Success, "");
            }
            else
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.FailedInternalError, "No Wi-Fi network profile to set.");
            }
            LoggerUtil.LogExit($"Result={response.Result}");
        }

        internal static void GetWifiPassphrase(PsdrGetWiFiPassphraseResponse response)
        {
            LoggerUtil.LogEntry();
            string passphrase = PrintUtil.ExecuteRunCommandFunction("GetWirelessPassphrase", "{}");
            response.UpdateResponse(PsdrGetWirelessPassphraseResult.Success, passphrase, "");
            LoggerUtil.LogExit();
        }

        /// <summary>The profile of the wireless network; null when there is none.</summary>
        private static string GetWifiProfileKeyPath()
        {
            if (!RegistryUtil.CheckRegistryKeyPathExists(NetworkProfilesKeyPath))
            {
                return null;
            }
            return RegistryUtil.GetRegistrySubKeys(NetworkProfilesKeyPath)
                .Select(profile => NetworkProfilesKeyPath + "\\" + profile)
                .FirstOrDefault(path => RegistryUtil.GetRegistryValue(path, "NameType") == WirelessNameType);
        }
    }
}
