using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace Tests
{
    public class LibraryTests
    {
        private const string Queues = @"
  'printQueues': [
    { 'name': 'Office', 'portName': 'WSD-1', 'driverName': 'D', 'deviceInstanceId': 'SWD\\PRINTENUM\\{1}', 'isDefault': true, 'isRoamQueue': false, 'roamQueuePortName': '' },
    { 'name': 'Roam', 'portName': 'RQ', 'driverName': 'U', 'deviceInstanceId': 'SWD\\PRINTENUM\\{2}', 'isDefault': false, 'isRoamQueue': true, 'roamQueuePortName': '#RQ#' },
    { 'name': 'Microsoft Print to PDF', 'portName': 'PORTPROMPT:', 'driverName': 'P', 'deviceInstanceId': 'SWD\\PRINTENUM\\{3}', 'isDefault': false } ]";

        [Fact]
        public void SystemPrintQueuesCarryTheirDefaultAndRoamFlags()
        {
            StandIn.Machine("{" + Queues + "}");

            var queues = Doctor.GetInstalledSystemPrintQueues();

            Assert.Equal(new[] { "Office:True:False", "Roam:False:True", "Microsoft Print to PDF:False:False" },
                queues.Select(q => $"{q.Name}:{q.IsDefault}:{q.IsRoamQueue}"));
            Assert.Equal(new[] { "Office", "Roam" }, Doctor.GetInstalledSystemPrintQueues(false).Select(q => q.Name));
        }
    }
}
