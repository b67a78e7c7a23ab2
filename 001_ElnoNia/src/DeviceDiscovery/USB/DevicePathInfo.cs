/*
 * Holds two strings, DevicePath and DeviceString, with no logic of its own.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Ixvevo.PrintScanDoctor;

namespace ElnoNia.DeviceDiscovery.USB
{
    internal class DevicePathInfo
    {
        public string DevicePath { get; set; }
        public string DeviceString { get; set; }
    }
}
