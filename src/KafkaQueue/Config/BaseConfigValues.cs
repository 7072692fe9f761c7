namespace KafkaQueue.Config
{
    public class Server
    {
        public string bootstrap_servers { get; set; } // host:port[,host:port...]
        public string queue_name { get; set; }
    }

    /// <summary>
    /// Kafka settings shared by every settings file, under the "server" key.
    /// </summary>
    public class BaseConfigValues
    {
        public Server server { get; set; }

        public Server GetServer() {
            return this.server;
        }

        public string GetServerQueueName() {
            return GetServer().queue_name;
        }
    }
}
