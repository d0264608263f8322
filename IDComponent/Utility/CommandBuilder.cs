using Newtonsoft.Json;

namespace IDComponent.Utility
{
    /// <summary>
    /// The command that the programs send to the service to start an engine operation: the
    /// operation's parameters as JSON (Parse reads them back on the service side).
    /// </summary>
    public class CommandBuilder
    {
        private readonly GlobalType.StructParams parameters;

        public CommandBuilder(GlobalType.StructParams parameters)
        {
            this.parameters = parameters;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(parameters);
        }

        public static GlobalType.StructParams Parse(string command)
        {
            return JsonConvert.DeserializeObject<GlobalType.StructParams>(command);
        }
    }
}
