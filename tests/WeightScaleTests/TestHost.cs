using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Confluent.Kafka;
using Newtonsoft.Json.Linq;
using Xunit;
using ScaleService = WeightScaleService.WeightScaleService;

// The reader keeps its port and sender in static fields, and every test writes to one event log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeightScaleTests
{
    /// <summary>
    /// What the machine gives the service here: an event log kept as files in a folder of this
    /// run (Mono's local event log) and a Kafka broker (librdkafka's mock cluster, in this process).
    /// </summary>
    static class TestHost
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "weight-scale-tests-" + Guid.NewGuid().ToString("N"));

        private static readonly Lazy<IAdminClient> mockCluster = new Lazy<IAdminClient>(() => {
            var config = new AdminClientConfig();
            config.Set("test.mock.num.brokers", "1");

            return new AdminClientBuilder(config).Build();
        });

        static TestHost() {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
        }

        public static string GetBootstrapServers() {
            var broker = mockCluster.Value.GetMetadata(TimeSpan.FromSeconds(10)).Brokers[0];

            return broker.Host + ":" + broker.Port;
        }

        /// <summary>
        /// Every message on the topic, from all its partitions, read until none comes for 3 s.
        /// </summary>
        public static List<string> GetMessages(string topic) {
            var config = new ConsumerConfig { BootstrapServers = GetBootstrapServers(), GroupId = "tests" };
            var messages = new List<string>();

            using (var consumer = new ConsumerBuilder<Ignore, string>(config).Build()) {
                var partitions = mockCluster.Value.GetMetadata(topic, TimeSpan.FromSeconds(10)).Topics[0].Partitions;
                consumer.Assign(partitions.Select(p => new TopicPartitionOffset(topic, p.PartitionId, Offset.Beginning)));

                ConsumeResult<Ignore, string> result;
                while ((result = consumer.Consume(TimeSpan.FromSeconds(3))) != null) {
                    messages.Add(result.Message.Value);
                }
            }

            return messages;
        }

        /// <summary>
        /// The settings file shipped with the service, changed by the test, written to a new file.
        /// </summary>
        public static string WriteSettings(Action<JObject> change) {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scale.json")));
            change(settings);

            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, settings.ToString());

            return path;
        }

        /// <summary>
        /// A service built once the event log is kept as files.
        /// </summary>
        public static ScaleService NewService() {
            return new ScaleService();
        }

        /// <summary>
        /// The event log the service writes to, as it hands it to the reader.
        /// </summary>
        public static EventLog GetEventLog(ScaleService service) {
            return (EventLog)typeof(ScaleService).GetField("eventLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        public static List<EventLogEntry> GetEntries() {
            return new EventLog("ERP_Weight_Scale_Log").Entries.Cast<EventLogEntry>().ToList();
        }
    }
}
