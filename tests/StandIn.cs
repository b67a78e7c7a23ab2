using System;
using System.IO;

namespace Tests
{
    /// <summary>Points the stand-ins at a machine file of the test's own.</summary>
    internal static class StandIn
    {
        public static void Machine(string json)
        {
            string path = Path.Combine(Path.GetTempPath(), "standin-machine-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json.Replace('\'', '"'));
            Environment.SetEnvironmentVariable("STANDIN_MACHINE", path);
        }
    }
}
