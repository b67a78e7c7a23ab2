// Stand-in for the Windows machine the elevated service acts on: one JSON file named by the
// environment variable STANDIN_MACHINE (a sample is stubs/machine.json). It is loaded at first
// use, and again whenever the variable names another file, and changed in memory only.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ElevatedService
{
    public static class StandInMachine
    {
        private static readonly object sync = new object();
        private static string loadedPath;
        private static JObject machine;

        /// <summary>Runs the action on the machine, one caller at a time.</summary>
        public static T Use<T>(Func<JObject, T> action)
        {
            lock (sync)
            {
                string path = Environment.GetEnvironmentVariable("STANDIN_MACHINE");
                if (machine == null || path != loadedPath)
                {
                    machine = string.IsNullOrEmpty(path) ? new JObject() : JObject.Parse(File.ReadAllText(path));
                    loadedPath = path;
                }
                return action(machine);
            }
        }

        /// <summary>The machine's list of that name, made empty when it has none.</summary>
        internal static JArray List(this JObject machine, string name)
        {
            if (!(machine[name] is JArray))
            {
                machine[name] = new JArray();
            }
            return (JArray)machine[name];
        }

        /// <summary>The first entry whose property equals the value, ignoring case; null when none.</summary>
        internal static JObject Find(this JArray list, string property, string value)
        {
            return list.OfType<JObject>().FirstOrDefault(o => string.Equals((string)o[property], value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
