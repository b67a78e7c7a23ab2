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

        /// <summary>On a free port of 127.0.0.1, or on the address and port given (address
        /// "127.0.0.x" and port 443 keep the address a plain IP, as LEDM and WSD paths need).</summary>
        public StandInPrinter(string description, string address = "127.0.0.1", int port = 0)
        {
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            string file = Path.Combine(Path.GetTempPath(), "printer-" + address.Replace(':', '_') + "-" + port + ".json");
            File.WriteAllText(file, description.Replace('\'', '"'));
            string script = Path.Combine(Path.GetDirectoryName(typeof(StandInPrinter).Assembly.Location), "../../../../stubs/printer/printer.py");
            process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --address {address} --port {port} --description \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.StandardOutput.ReadLine();
            Address = port == 443 ? address : (address.Contains(":") ? "[" + address + "]" : address) + ":" + port;
        }

        public string Address { get; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
