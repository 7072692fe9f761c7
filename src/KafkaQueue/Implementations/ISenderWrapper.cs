using System.Collections.Generic;

namespace KafkaQueue.Implementations
{
    /// <summary>
    /// A message for KafkaSender: the topic it goes to and the values sent as its JSON.
    /// </summary>
    public interface ISenderWrapper
    {
        string GetTopicName();

        Dictionary<string, object> GetValues();
    }
}
