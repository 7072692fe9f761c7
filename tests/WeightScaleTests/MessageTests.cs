/*
 * Tests the message wrapper and the sender together. The With calls fill a dictionary keyed by
 * field name, and a second With on the same field throws ArgumentException. Send puts that
 * dictionary as JSON on the wrapper's topic in the test broker, where GetMessages reads it back.
 */
using System;
using System.Collections.Generic;
using KafkaQueue.Clients;
using KafkaQueue.Config;
using Newtonsoft.Json.Linq;
using RecordWeight.Config;
using RecordWeight.Wrappers;
using Xunit;

namespace WeightScaleTests
{
    public class MessageTests
    {
        [Fact]
        public void WithCallsFillTheValuesUnderTheirKeys() {
            var wrapper = RecordWeightWrapper.newInstance()
                .WithDocumentKey("record_weight")
                .WithTopicName("weight_scale")
                .WithWeight(125)
                .WithDisplayWeight("125 kg");

            // The weight goes in as 125 but is expected as the double 125.0, so the test expects
            // WithWeight to store it as a double.
            var expected = new Dictionary<string, object> {
                { "document_key", "record_weight" },
                { "topic_name", "weight_scale" },
                { "weight", 125.0 },
                { "display_weight", "125 kg" },
            };
            Assert.Equal(expected, wrapper.GetValues());
            Assert.Equal("weight_scale", wrapper.GetTopicName());
        }

        [Fact]
        public void SecondWithOfTheSameFieldThrows() {
            var wrapper = RecordWeightWrapper.newInstance().WithWeight(125);

            Assert.Throws<ArgumentException>(() => wrapper.WithWeight(130));
        }

        [Fact]
        public void SendPutsTheValuesOnTheirTopicAsJson() {
            // A fresh topic for each run means GetMessages can only find the message sent here.
            var topic = "send-" + Guid.NewGuid().ToString("N");
            var path = TestHost.WriteSettings(s => s["server"]["bootstrap_servers"] = TestHost.GetBootstrapServers());
            var sender = new KafkaSender(new ConfigLoader<ScaleValues>(path).GetConfigValues());

            sender.Send(RecordWeightWrapper.newInstance().WithTopicName(topic).WithWeight(12.5));

            var message = JObject.Parse(Assert.Single(TestHost.GetMessages(topic)));
            // DeepEquals on the whole object means the JSON holds only the keys set by With calls,
            // with no document key or display weight. The message text is shown if the check
            // fails.
            Assert.True(JToken.DeepEquals(new JObject { ["topic_name"] = topic, ["weight"] = 12.5 }, message), message.ToString());
        }
    }
}
