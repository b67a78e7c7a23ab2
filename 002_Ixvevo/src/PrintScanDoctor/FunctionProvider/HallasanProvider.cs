using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.FunctionProvider
{
    public sealed class HallasanProvider
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// Logs the call and passes the function name and raw parameter string through unchanged;
        /// the result string comes back as produced by the helper.
        /// </summary>
        public string RunCommand(string functionName, string parameters)
        {
            LoggerUtil.LogEntry("function Name=" + functionName, '*');
            LoggerUtil.LogMultiLineInfo("parameters=" + parameters);

            var functionResult = RunCommandHelper.ExecuteRunCommandFunction(functionName, parameters);

            LoggerUtil.LogExit($"RunCommand Response : [{functionResult}]");
            return functionResult;
        }
    }
}
