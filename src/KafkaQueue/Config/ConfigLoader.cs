using System.IO;
using Newtonsoft.Json;

namespace KafkaQueue.Config
{
    /// <summary>
    /// Reads a JSON settings file whose keys are the property names of T.
    /// </summary>
    public class ConfigLoader<T>
    {
        private string path;

        public ConfigLoader(string path) {
            this.path = path;
        }

        public T GetConfigValues() {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(this.path));
        }
    }
}
