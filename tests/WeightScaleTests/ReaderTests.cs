/*
 * Runs the serial reader against a socat pseudo-terminal pair and checks what reaches Kafka and
 * the event log. Each test writes its own settings file with the port path and a fresh topic. The
 * first test starts the reader and takes its static port by reflection. It feeds two readings
 * through the other end, firing DataReceived by hand, then checks for one message and two log
 * entries and that Stop closes the port. The second test expects Start to throw an IOException for
 * a port path that does not exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WeightScaleReader;
using Xunit;

namespace WeightScaleTests
{
    /// <summary>
    /// A socat pseudo-terminal pair stands in for the scale's cable; the reader opens one end and
    /// the test writes readings to the other. Needs stubs/libptymodem.so preloaded (README).
    /// </summary>
    public class ReaderTests
    {
        /// <summary>
        /// The reader is given the EventLog field of a fresh service, the same log the service
        /// would hand it. The field is static, so both tests share it.
        /// </summary>
        private static readonly EventLog eventLog = TestHost.GetEventLog(TestHost.NewService());

        private static string WriteSettings(string portName, string topic) {
            return TestHost.WriteSettings(s => {
                s["scale"]["port_name"] = portName;
                s["scale"]["waiting_time"] = 500;
                s["scale"]["buffer_waiting_time"] = 100;
                s["server"]["bootstrap_servers"] = TestHost.GetBootstrapServers();
                // The topic is set as the queue name, and the first test finds the reader's
                // message on that topic.
                s["server"]["queue_name"] = topic;
            });
        }

        /// <summary>
        /// Writes a reading to the cable and raises the port's DataReceived, as Windows does when
        /// bytes arrive; Mono never raises it.
        /// </summary>
        private static void SendReading(Stream cable, SerialPort port, string reading) {
            var bytes = Encoding.ASCII.GetBytes(reading);
            cable.Write(bytes, 0, bytes.Length);
            cable.Flush();

            // The event args are built through their non-public constructor, with SerialData.Chars
            // as the event type.
            var args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { SerialData.Chars }, null);
            // Invoking the non-public OnDataReceived on the reader's own port runs the reader's
            // handler right after the bytes are written.
            typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(port, new[] { args });
        }

        [Fact]
        public void EachReadingWithAWeightGoesToKafkaAndStopClosesThePort() {
            var scaleEnd = Path.Combine(TestHost.Folder, "scale");
            var cableEnd = Path.Combine(TestHost.Folder, "cable");
            var topic = "scale-" + Guid.NewGuid().ToString("N");

            using (var socat = Process.Start("socat", $"pty,raw,echo=0,link={scaleEnd} pty,raw,echo=0,link={cableEnd}")) {
                try {
                    // socat makes the links a moment after it starts, so this polls up to 100 ×
                    // 100 ms = 10 s for both. It goes on even if they never appear.
                    for (int i = 0; i < 100 && !(File.Exists(scaleEnd) && File.Exists(cableEnd)); i++) Thread.Sleep(100);

                    var reader = new ScaleSenderRS232(WriteSettings(scaleEnd, topic), eventLog);
                    reader.Start();
                    // The field is read after Start, so it holds the port that Start opened.
                    var port = (SerialPort)typeof(ScaleSenderRS232).GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

                    using (var cable = new FileStream(cableEnd, FileMode.Open, FileAccess.Write)) {
                        SendReading(cable, port, "ST,GS  125 kg\r\n");
                        // This reading carries no weight. The test expects it to produce only an
                        // Invalid Input log entry and no message, so Assert.Single below sees just
                        // the first reading.
                        SendReading(cable, port, "ST,US  OL\r\n");
                    }

                    var message = JObject.Parse(Assert.Single(TestHost.GetMessages(topic)));
                    Assert.Equal(125.0, (double)message["weight"]);
                    Assert.Equal("125 kg", (string)message["display_weight"]);
                    Assert.Equal("record_weight", (string)message["document_key"]);
                    Assert.Equal(topic, (string)message["topic_name"]);
                    var entries = TestHost.GetEntries();
                    // The expected text ends in a line break, so StartsWith allows more lines
                    // after it in the entry.
                    Assert.Contains(entries, e => e.Message.StartsWith("Display Weight: 125 kg\n"));
                    Assert.Contains(entries, e => e.Message.StartsWith("Invalid Input: ST,US  OL"));

                    reader.Stop();
                    // The port may close only after Stop returns, so this polls for up to 10 × 100
                    // ms = 1 s before asserting.
                    for (int i = 0; i < 10 && port.IsOpen; i++) Thread.Sleep(100);
                    Assert.False(port.IsOpen);
                } finally {
                    // socat is killed even when an assertion fails, so it does not outlive the
                    // test.
                    if (!socat.HasExited) socat.Kill();
                }
            }
        }

        [Fact]
        public void StartThrowsWhenThePortCannotBeOpened() {
            var reader = new ScaleSenderRS232(WriteSettings(Path.Combine(TestHost.Folder, "no-such-port"), "unused"), eventLog);

            // ThrowsAny passes for IOException or any subclass of it.
            Assert.ThrowsAny<IOException>(() => reader.Start());
        }
    }
}
