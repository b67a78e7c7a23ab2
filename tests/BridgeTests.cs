using System;
using System.Linq;
using Ixvevo.Bridge.Client.SDKs.DeviceSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Xunit;

namespace Tests
{
    public class BridgeTests
    {
        private const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Test";

        public BridgeTests()
        {
            StandIn.Machine(@"{
  'services': [ { 'name': 'Spooler', 'state': 4, 'startupType': 2 } ],
  'registry': { 'HKEY_LOCAL_MACHINE\\SOFTWARE\\Test\\Sub': { 'Name': { 'dataType': 1, 'valueData': 'x' } } },
  'devices': [ { 'instanceId': 'USB\\VID_03F0\\1', 'hardwareIds': [ 'USB\\VID_03F0' ], 'deviceClass': 'usb', 'name': 'Printer', 'status': 25182218, 'problem': 0 } ],
  'printQueues': [ { 'name': 'Office', 'portName': 'P1', 'driverName': 'D', 'jobs': [ { 'ageSeconds': 600, 'status': 2 } ], 'status': 129, 'attributes': 1024,
                     'isRoamQueue': false, 'roamQueuePortName': '', 'printerOfflineFixPortName': '', 'diagonoseAndFixSuccessInfo': '', 'diagonoseAndFixRunCountInfo': '' } ]
}");
        }

        [Fact]
        public void NTServiceStopsStartsAndKeepsItsStartupType()
        {
            bool stopped = WindowsNTHelper.StopNTServiceAsync("Spooler").Result;
            ulong stateStopped = WindowsNTHelper.GetNTServiceStatusAsync("Spooler").Result;
            WindowsNTHelper.SetNTServiceStartupTypeAsync("Spooler", 4).Wait();
            bool startedWhileDisabled = WindowsNTHelper.StartNTServiceAsync("Spooler").Result;
            WindowsNTHelper.SetNTServiceStartupTypeAsync("Spooler", 2).Wait();

            Assert.True(stopped);
            Assert.Equal(NTServiceState.ENServiceStopped, stateStopped);
            Assert.False(startedWhileDisabled);
            Assert.True(WindowsNTHelper.StartNTServiceAsync("Spooler").Result);
            Assert.Equal(NTServiceState.ENServiceRunning, WindowsNTHelper.GetNTServiceStatusAsync("Spooler").Result);
            Assert.Equal(2ul, WindowsNTHelper.GetNTServiceStartupTypeAsync("Spooler").Result);
        }

        [Fact]
        public void RegistryWritesReadsAndListsSubKeys()
        {
            Assert.True(WindowsRegistryHelper.WriteRegistryValueAsync(Key, "Count", RegistryValueDataTypes.REG_DWORD, 3).Result);

            var value = WindowsRegistryHelper.ReadRegistryValueAsync(Key, "Count").Result;
            Assert.Equal(RegistryValueDataTypes.REG_DWORD, value.DataType);
            Assert.Equal(3L, value.DataValue);
            Assert.True(WindowsRegistryHelper.CheckKeyPathExistsAsync(Key + @"\Sub").Result);
            Assert.Equal(new[] { "Sub" }, WindowsRegistryHelper.ReadRegistrySubKeysAsync(Key).Result.Keys.ToArray());
        }

        [Fact]
        public void AMissingKeyPathOrServiceBecomesTheErrorOfItsTable()
        {
            var keyError = Assert.Throws<AggregateException>(() => WindowsRegistryHelper.ReadRegistryValueAsync(@"HKEY_LOCAL_MACHINE\SOFTWARE\None", "A").Wait()).InnerException;
            var serviceError = Assert.Throws<AggregateException>(() => WindowsNTHelper.StartNTServiceAsync("None").Wait()).InnerException;

            Assert.Equal(8004, keyError.HResult);
            Assert.EndsWith(@"unable to do operation key path HKEY_LOCAL_MACHINE\SOFTWARE\None doesn't exist", keyError.Message);
            Assert.False(WindowsRegistryHelper.CheckKeyPathExistsAsync(@"HKEY_LOCAL_MACHINE\SOFTWARE\None").Result);
            Assert.EndsWith("unable to do operation service None doesn't exist", serviceError.Message);
        }

        [Fact]
        public void DeviceIsDisabledAndEnabledAgain()
        {
            var disabled = DeviceHelper.DisableAsync(@"USB\VID_03F0", "usb").Result;
            var statusDisabled = DeviceHelper.GetStatusAsync(@"USB\VID_03F0", "usb").Result;
            var enabled = DeviceHelper.EnableAsync(@"USB\VID_03F0", "usb").Result;
            var missing = DeviceHelper.GetStatusAsync(@"USB\VID_0000", "usb").Result;

            Assert.Equal(@"USB\VID_03F0\1: Disabled", (string)disabled["resultStrings"][0]);
            Assert.Equal(@"Status: 25183242, Problem: 22", (string)statusDisabled["resultStrings"][1]);
            Assert.Equal(@"USB\VID_03F0\1: Enabled", (string)enabled["resultStrings"][0]);
            Assert.Equal(2, (int)missing["resultStatus"]);
        }

        [Fact]
        public void PrinterCommandsChangeWhatTheQueueReports()
        {
            bool stuck = PsdrHelper.CheckAgeOfFirstPrintJobInErrorStateAsync("Office").Result;
            PsdrHelper.SetPrinterInfoAsync("Office", PrintCommands.ClearPrintJobs).Wait();
            PsdrHelper.SetPrinterInfoAsync("Office", PrintCommands.SetPrinterOnline).Wait();
            PsdrHelper.SetPrinterInfoAsync("Office", PrintCommands.ResumePrinter).Wait();

            var info = PsdrHelper.GetPrinterInfoAsync("Office").Result;
            Assert.True(stuck);
            Assert.Equal(0, (int)info["jobs"]);
            Assert.Equal(0, (int)info["status"]);
            Assert.Equal(0, (int)info["attributes"]);
        }
    }
}
