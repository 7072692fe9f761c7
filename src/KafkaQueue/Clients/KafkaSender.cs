using Confluent.Kafka;
using KafkaQueue.Config;
using KafkaQueue.Implementations;
using Newtonsoft.Json;

namespace KafkaQueue.Clients
{
    /// <summary>
    /// One producer for the server in the settings. Each message is the JSON of the wrapper's
    /// values, with no key.
    /// </summary>
    public class KafkaSender
    {
        private IProducer<Null, string> producer;

        public KafkaSender(BaseConfigValues configValues) {
            var config = new ProducerConfig { BootstrapServers = configValues.GetServer().bootstrap_servers };

            this.producer = new ProducerBuilder<Null, string>(config).Build();
        }

        /// <summary>
        /// Returns once the broker has the message; a failed delivery throws.
        /// </summary>
        public void Send(ISenderWrapper wrapper) {
            var message = new Message<Null, string> { Value = JsonConvert.SerializeObject(wrapper.GetValues()) };

            this.producer.ProduceAsync(wrapper.GetTopicName(), message).GetAwaiter().GetResult();
        }
    }
}
