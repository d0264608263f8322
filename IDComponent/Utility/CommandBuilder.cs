using Newtonsoft.Json;

namespace IDComponent.Utility
{
    /// <summary>
    /// The command line of a backup or restore job sent to the service: the job's parameters
    /// serialized as JSON, read back by the service with <see cref="Parse"/>.
    /// </summary>
    public class CommandBuilder
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        private readonly GlobalType.StructParams structParams;

        public CommandBuilder(GlobalType.StructParams structParams)
        {
            this.structParams = structParams;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(structParams, Formatting.None, settings);
        }

        public static GlobalType.StructParams Parse(string commandLine)
        {
            return JsonConvert.DeserializeObject<GlobalType.StructParams>(commandLine, settings);
        }
    }
}
