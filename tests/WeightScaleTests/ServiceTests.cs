/*
 * Drives the service's timer tick, OnStart and OnStop directly, using reflection for the
 * non-public ones, and checks the event log after each call. The first test ticks without the
 * settings variable and expects a start error, no reader, and an OnStop that still logs. The
 * second test stops right after starting and waits past a timer period to see that no later tick
 * logs after OnStop.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ScaleService = WeightScaleService.WeightScaleService;

namespace WeightScaleTests
{
    public class ServiceTests
    {
        [Fact]
        public void TickWithoutTheSettingsVariableLogsAStartErrorAndStopNeedsNoReader() {
            // A machine-level variable can't be set on Linux, so ERP_WEIGHT_SCALE_FILE reads as unset.
            var service = TestHost.NewService();

            service.OnTimer(null, null);

            Assert.Contains(TestHost.GetEntries(), e => e.InstanceId == 4 && e.EntryType == EventLogEntryType.Error
                && e.Message.StartsWith("Start Error: System.Exception: Arguments Not Found"));
            // The reader field stays null when the tick fails, so the OnStop call below runs with
            // no reader.
            Assert.Null(typeof(ScaleService).GetField("weightScaleReader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service));

            typeof(ScaleService).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

            Assert.Equal("In OnStop.", TestHost.GetEntries().Last().Message);
        }

        [Fact]
        public void NoTickStartsAReaderAfterTheStop() {
            var service = TestHost.NewService();

            typeof(ScaleService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            typeof(ScaleService).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            // The timer ticks every 6 s.
            Thread.Sleep(7000);

            // Seven seconds outlasts one 6 s tick, so a tick that fired after OnStop would have
            // logged something after "In OnStop.".
            Assert.Equal("In OnStop.", TestHost.GetEntries().Last().Message);
        }
    }
}
