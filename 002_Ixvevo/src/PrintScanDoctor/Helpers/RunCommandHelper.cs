using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Runs a named function of the elevated service.
    /// </summary>
    internal static class RunCommandHelper
    {
        /// <summary>The function's result as the service returns it.</summary>
        internal static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            return PrintUtil.ExecuteRunCommandFunction(functionName, parameters);
        }
    }
}
