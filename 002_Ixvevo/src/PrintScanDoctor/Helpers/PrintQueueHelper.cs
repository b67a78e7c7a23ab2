using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// The installed print queues: their names, which is the default, which is the roam queue,
    /// and which are the operating system's own (no printer behind them).
    /// </summary>
    internal static class PrintQueueHelper
    {
        /// <summary>Queues Windows installs for itself; names start with one of these.</summary>
        private static readonly string[] standardOSPrintQueues =
        {
            "Microsoft Print to PDF", "Microsoft XPS Document Writer", "Fax", "OneNote", "Send To OneNote"
        };

        /// <summary>The queue names; null when there are none.</summary>
        internal static List<string> GetInstalledPrintQueues()
        {
            return CommonUtil.GetInstalledPrintQueues();
        }

        /// <summary>Each queue with its default and roam flags; the operating system's own
        /// queues only when asked for.</summary>
        internal static List<SystemPrintQueue> GetSystemPrintQueueList(bool includeStandardOSQueues = true)
        {
            LoggerUtil.LogEntry($"includeStandardOSQueues={includeStandardOSQueues}");
            var systemPrintQueues = new List<SystemPrintQueue>();
            foreach (var printQueue in CommonUtil.GetInstalledPrintQueuesList() ?? Enumerable.Empty<Issues.Shared.PrintQueue>())
            {
                if (includeStandardOSQueues || !IsStandardOSPrintQueue(printQueue.QueueName))
                {
                    systemPrintQueues.Add(new SystemPrintQueue
                    {
                        Name = printQueue.QueueName,
                        IsDefault = printQueue.IsDefault,
                        IsRoamQueue = PrintUtil.IsRoamQueue(printQueue.QueueName, out _),
                    });
                }
            }
            LoggerUtil.LogExit($"count={systemPrintQueues.Count}");
            return systemPrintQueues;
        }

        internal static bool IsStandardOSPrintQueue(string printQueueName)
        {
            return !string.IsNullOrEmpty(printQueueName)
                && standardOSPrintQueues.Any(name => printQueueName.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        }

        internal static bool IsRoamQueueInstalled(out string roamQueueName)
        {
            roamQueueName = GetSystemPrintQueueList(false).FirstOrDefault(q => q.IsRoamQueue)?.Name ?? "";
            return roamQueueName != "";
        }

        /// <summary>Deletes the roam queue; true also when there is none.</summary>
        internal static bool DeleteRoamQueue()
        {
            LoggerUtil.LogEntry();
            bool deleted = true;
            try
            {
                if (IsRoamQueueInstalled(out string roamQueueName))
                {
                    deleted = PrintUtil.DeletePrinter(roamQueueName);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                deleted = false;
            }
            LoggerUtil.LogExit($"deleted={deleted}");
            return deleted;
        }
    }
}
