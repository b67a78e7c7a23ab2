using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>Runs stubs/printer/printer.py on a free loopback port with a description of the
    /// test's own; Address is "127.0.0.1:port".</summary>
    internal sealed class StandInPrinter : IDisposable
    {
        private readonly Process process;

        public StandInPrinter(string description)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string file = Path.Combine(Path.GetTempPath(), "printer-" + port + ".json");
            File.WriteAllText(file, description.Replace('\'', '"'));
            string script = Path.Combine(Path.GetDirectoryName(typeof(StandInPrinter).Assembly.Location), "../../../../stubs/printer/printer.py");
            process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --address 127.0.0.1 --port {port} --description \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.StandardOutput.ReadLine();
            Address = "127.0.0.1:" + port;
        }

        public string Address { get; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
