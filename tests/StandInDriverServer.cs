using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs stubs/driver-server on 127.0.0.1:8744 (tests/App.config) over a copy of its
    /// sample files, changed as the test says, and makes Mono trust its certificate.</summary>
    internal sealed class StandInDriverServer : IDisposable
    {
        private readonly Process process;

        public StandInDriverServer(Func<string, string> changeXml = null)
        {
            string stubs = Path.Combine(Path.GetDirectoryName(typeof(StandInDriverServer).Assembly.Location), "../../../../stubs/driver-server");
            Folder = Path.Combine(Path.GetTempPath(), "driver-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(stubs, "files")))
            {
                string copy = Path.Combine(Folder, Path.GetFileName(file));
                File.Copy(file, copy);
                if (copy.EndsWith(".xml") && changeXml != null)
                {
                    File.WriteAllText(copy, changeXml(File.ReadAllText(copy)));
                }
            }
            process = Process.Start(new ProcessStartInfo("python3", $"\"{stubs}/driver_server.py\" --port 8744 --folder \"{Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string certificate = process.StandardOutput.ReadLine().Substring("certificate ".Length);
            process.StandardOutput.ReadLine();
            Process.Start(new ProcessStartInfo("cert-sync", $"--quiet --user \"{certificate}\"") { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>The folder served.</summary>
        public string Folder { get; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
