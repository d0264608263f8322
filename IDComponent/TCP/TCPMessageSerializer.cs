using Newtonsoft.Json;

namespace IDComponent.TCP
{
    /// <summary>
    /// Turns a message into one line of JSON that names its class, and back, so a subclass
    /// arrives as that subclass with all its fields.
    /// </summary>
    internal static class TCPMessageSerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.None
        };

        public static string Serialize(TCPMessage message)
        {
            return JsonConvert.SerializeObject(message, typeof(TCPMessage), settings);
        }

        public static TCPMessage Deserialize(string line)
        {
            return JsonConvert.DeserializeObject<TCPMessage>(line, settings);
        }
    }
}
