// Stand-in for the members of System.Management.Automation (PowerShell with the Hyper-V module)
// that Hyperv calls when not built on Windows. Commands and plain pipelines
// ("Get-VM -Id 'x' | Rename-VM -NewName 'y'", runspace $variables allowed) run against the folder
// host of HostFolder.cs; the Hyper-V cmdlets it knows are in HostShell.cs. Anything else is
// reported in Streams.Error as an unknown term.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public class PSDataCollection<T> : Collection<T>
    {
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(object value) { Value = value; }
        public object Value { get; }
    }

    public class PSPropertyCollection
    {
        readonly Dictionary<string, object> values;
        internal PSPropertyCollection(Dictionary<string, object> values) { this.values = values; }
        public PSPropertyInfo this[string name] { get { object v; return values.TryGetValue(name, out v) ? new PSPropertyInfo(v) : null; } }
    }

    public class PSObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public PSPropertyCollection Properties { get { return new PSPropertyCollection(Values); } }
        public override string ToString() { return Convert.ToString(Values.TryGetValue("Name", out object n) ? n : ""); }
    }

    public class ErrorRecord
    {
        internal ErrorRecord(string message) { Exception = new RuntimeException(message); }
        public Exception Exception { get; }
        public override string ToString() { return Exception.Message; }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<string> Warning { get; } = new PSDataCollection<string>();
    }

    public class PSCommand
    {
        internal readonly List<KeyValuePair<string, List<KeyValuePair<string, object>>>> Pipeline = new List<KeyValuePair<string, List<KeyValuePair<string, object>>>>();
        internal readonly List<string> Scripts = new List<string>();
        public void Clear() { Pipeline.Clear(); Scripts.Clear(); }
    }

    public class PowerShell : IDisposable
    {
        volatile bool stopped;

        public static PowerShell Create() { return new PowerShell(); }

        public Runspace Runspace { get; set; }
        public PSCommand Commands { get; } = new PSCommand();
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public bool HadErrors { get { return Streams.Error.Count > 0; } }

        public PowerShell AddCommand(string cmdlet)
        {
            Commands.Pipeline.Add(new KeyValuePair<string, List<KeyValuePair<string, object>>>(cmdlet, new List<KeyValuePair<string, object>>()));
            return this;
        }

        public PowerShell AddParameter(string parameterName) { return AddParameter(parameterName, true); }

        public PowerShell AddParameter(string parameterName, object value)
        {
            Commands.Pipeline.Last().Value.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public PowerShell AddScript(string script)
        {
            Commands.Scripts.Add(script);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            var output = new PSDataCollection<PSObject>();
            Run(output);
            return output;
        }

        public IAsyncResult BeginInvoke<TInput, TOutput>(PSDataCollection<TInput> input, PSDataCollection<TOutput> output)
        {
            // The input collection is ignored. Only objects that reach the end of a pipeline go to
            // output, and only after the whole run has finished.
            return Task.Run(() =>
            {
                var results = new PSDataCollection<PSObject>();
                Run(results);
                foreach (PSObject o in results) { output.Add((TOutput)(object)o); }
            });
        }

        /// <summary>
        /// Stop only sets a flag, which Run checks before each pipeline. A pipeline that is already
        /// running still finishes, and the stop becomes an error record instead of the
        /// PipelineStoppedException that real PowerShell raises.
        /// </summary>
        public void Stop() { stopped = true; }

        void Run(Collection<PSObject> output)
        {
            var pipelines = Commands.Scripts.SelectMany(s => s.Split(';')).Where(s => s.Trim().Length > 0)
                .Select(s => HostShell.Parse(s, Runspace)).ToList();
            if (Commands.Pipeline.Count > 0)
            {
                pipelines.Add(Commands.Pipeline);
            }
            foreach (var pipeline in pipelines)
            {
                if (stopped) { Streams.Error.Add(new ErrorRecord("The pipeline has been stopped.")); return; }
                try
                {
                    List<PSObject> input = null;
                    foreach (var command in pipeline)
                    {
                        input = HostShell.Run(command.Key, command.Value, input);
                    }
                    foreach (PSObject o in input ?? new List<PSObject>()) { output.Add(o); }
                }
                catch (Exception e)
                {
                    // Every failure becomes an error record and the next pipeline still runs;
                    // Invoke never throws.
                    Streams.Error.Add(new ErrorRecord(e.Message));
                }
            }
        }

        public void Dispose() { }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class SessionStateProxy
    {
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public void SetVariable(string name, object value) { Variables[name] = value; }
        public object GetVariable(string name) { object v; return Variables.TryGetValue(name, out v) ? v : null; }
    }

    public class Runspace : IDisposable
    {
        public SessionStateProxy SessionStateProxy { get; } = new SessionStateProxy();
        public RunspaceState State { get; private set; }
        /// <summary>
        /// Open and Close only change State; no session is created.
        /// </summary>
        public void Open() { State = RunspaceState.Opened; }
        public void Close() { State = RunspaceState.Closed; }
        public void Dispose() { Close(); }
    }

    public enum RunspaceState { BeforeOpen, Opened, Closed }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() { return new Runspace(); }
    }
}
