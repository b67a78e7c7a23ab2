using System;
using Ixvevo.PrintScanDoctor;
using Ixvevo.PrintScanDoctor.Enums;

namespace Example
{
    /// <summary>
    /// Calls a few jobs of the library as its caller would and prints what comes back. The
    /// argument is the address of a printer to read the LEDM pages of.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var doctor = new PrintScanDoctor();
            doctor.Initialize(false, "example");

            Console.WriteLine("Elevated service running: {0}, version {1}", PrintScanDoctor.IsPsdrServiceRunning(), PrintScanDoctor.GetNTServiceVersion());
            foreach (SystemPrintQueue queue in PrintScanDoctor.GetInstalledSystemPrintQueues())
            {
                Console.WriteLine("Print queue {0} (default: {1}, roam queue: {2})", queue.Name, queue.IsDefault, queue.IsRoamQueue);
                PsdrTestResponse spooler = doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PrintSpooler, PrintQueueName = queue.Name, Type = TestType.Common });
                Console.WriteLine("  Print spooler test: {0}, fix: {1}", spooler.DiagnoseInfo.Result, spooler.FixInfo.Result);
            }
            if (args.Length > 0)
            {
                Console.WriteLine("IPv6 address of {0}: {1}", args[0], doctor.GetIPV6AddressFromLEDM(args[0]));
            }
        }
    }
}
