// Stand-in for the members of System.Management (WMI) that Hyperv calls, answered from the
// folder host in HostFolder.cs: WQL "SELECT * FROM class [WHERE a = 'v' [AND ...]]" and
// "ASSOCIATORS OF {path} WHERE AssocClass = Msvm_HostedDependency", related objects, and the
// methods of the host services (run at once, or as a completed job).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum TextFormat { Mof, CimDtd20, WmiDtd20 }

    public class ManagementScope
    {
        public ManagementScope(string path) { Path = new ManagementPath(path); }
        public ManagementPath Path { get; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Connect here only sets the flag; the real ManagementScope opens a connection to the WMI
        /// namespace and throws if it cannot.
        /// </summary>
        public void Connect() { IsConnected = true; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { Path = path; }
        public string Path { get; }
        public string ClassName { get { int dot = Path.IndexOf('.'); return dot < 0 ? Path : Path.Substring(0, dot); } }
        public override string ToString() { return Path; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) { QueryString = query; }
        public string QueryString { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        readonly Dictionary<string, object> values;
        internal PropertyDataCollection(Dictionary<string, object> values) { this.values = values; }
        public int Count { get { return values.Count; } }
        public IEnumerator GetEnumerator() { return values.GetEnumerator(); }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(IEnumerable<ManagementObject> items) { this.items = items.ToList(); }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { items.Clear(); }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            // Reading a property that is not defined gives null in this stub, and writing one adds
            // it. The real ManagementBaseObject throws ManagementException for an unknown property
            // name.
            get { object v; return Values.TryGetValue(name, out v) ? v : null; }
            set { Values[name] = value; }
        }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection(Values); } }
        public PropertyDataCollection SystemProperties { get { return new PropertyDataCollection(Values.Where(p => p.Key.StartsWith("__")).ToDictionary(p => p.Key, p => p.Value)); } }

        /// <summary>The properties as a WMI DTD 2.0 instance, the form the host methods take.</summary>
        public string GetText(TextFormat format)
        {
            // The format argument is ignored and the output is always this XML. The real GetText
            // gives MOF text for TextFormat.Mof.
            var xml = new StringBuilder("<INSTANCE CLASSNAME=\"" + this["__CLASS"] + "\">");
            foreach (var p in Values.Where(p => !p.Key.StartsWith("__")))
            {
                xml.Append("<PROPERTY NAME=\"" + p.Key + "\"><VALUE>" + Security.SecurityElement.Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture)) + "</VALUE></PROPERTY>");
            }
            return xml.Append("</INSTANCE>").ToString();
        }

        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        static readonly Dictionary<string, ManagementObject> Jobs = new Dictionary<string, ManagementObject>();
        ManagementObject jobResult;

        internal ManagementObject(string className, string key, string value)
        {
            this["__CLASS"] = className;
            this[key] = value;
            Path = new ManagementPath(className + "." + key + "=\"" + value + "\"");
        }

        /// <summary>An object by its path: a job of this session or an object of the host.</summary>
        public ManagementObject(string path) : this(null, new ManagementPath(path), null) { }

        public ManagementObject(ManagementScope scope, ManagementPath path, object options)
        {
            Path = path;
            Get();
        }

        public ManagementPath Path { get; private set; }

        public void Get()
        {
            ManagementObject found;
            if (!Jobs.TryGetValue(Path.Path, out found))
            {
                found = HostFolder.Find(Path.Path);
            }
            if (found == null)
            {
                throw new ManagementException("Not found: " + Path.Path);
            }
            foreach (var p in found.Values) { Values[p.Key] = p.Value; }
            jobResult = found.jobResult;
        }

        internal static ManagementObject NewJob(ManagementObject result)
        {
            var job = new ManagementObject("Msvm_ConcreteJob", "InstanceID", Guid.NewGuid().ToString().ToUpperInvariant());
            job["JobState"] = (ushort)7;
            job.jobResult = result;
            Jobs[job.Path.Path] = job;
            return job;
        }

        string ClassName { get { return Convert.ToString(this["__CLASS"]); } }

        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            return GetRelated(relatedClass, null, null, null, null, null, false, null);
        }

        public ManagementObjectCollection GetRelated(string relatedClass, string relationshipClass, string relationshipQualifier, string relatedQualifier, string relatedRole, string thisRole, bool classDefinitionsOnly, object options)
        {
            string vmid = Convert.ToString(this["VirtualSystemIdentifier"] ?? this["Name"]);
            IEnumerable<ManagementObject> related = Enumerable.Empty<ManagementObject>();
            bool settings = string.Equals(relatedClass, "Msvm_VirtualSystemSettingData", StringComparison.OrdinalIgnoreCase);
            if (jobResult != null)
            {
                related = new[] { jobResult }.Where(r => string.Equals(r.ClassName, relatedClass, StringComparison.OrdinalIgnoreCase));
            }
            else if (ClassName.EndsWith("Service") && settings)
            {
                // a host service relates to every settings object of the host
                related = HostFolder.SettingData();
            }
            else if (ClassName == "Msvm_ComputerSystem" && settings)
            {
                var all = HostFolder.SettingData().Where(s => (string)s["VirtualSystemIdentifier"] == vmid);
                related = relationshipClass == "Msvm_MostCurrentSnapshotInBranch"
                    ? all.Where(s => ((string)s["VirtualSystemType"]).Contains(":Snapshot:")).OrderBy(s => (string)s["CreationTime"]).Reverse().Take(1)
                    : all.Where(s => ((string)s["VirtualSystemType"]).EndsWith(":System:Realized"));
            }
            else if (ClassName == "Msvm_VirtualSystemSettingData" && (relatedClass.EndsWith("AllocationSettingData", StringComparison.OrdinalIgnoreCase)))
            {
                related = HostFolder.Disks(vmid);
            }
            return new ManagementObjectCollection(related);
        }

        public ManagementObjectCollection GetRelationships(string relationshipClass)
        {
            var links = new List<ManagementObject>();
            if (relationshipClass == "Msvm_ReferencePointOfVirtualSystem")
            {
                foreach (ManagementObject rp in HostFolder.ReferencePoints(Convert.ToString(this["Name"])))
                {
                    var link = new ManagementObject(relationshipClass, "Dependent", rp.Path.Path);
                    link["Antecedent"] = Path.Path;
                    links.Add(link);
                }
            }
            return new ManagementObjectCollection(links);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // The method name is ignored and the result is always an empty parameter object. The
            // real call returns the declared in-parameters of that method and throws if the method
            // does not exist.
            var inParams = new ManagementBaseObject();
            inParams["__CLASS"] = "__PARAMETERS";
            return inParams;
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            // The options and the object invoked on are ignored. Every method goes to the folder
            // host, whichever service or instance it is called on.
            return HostFolder.Invoke(methodName, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementScope scope, ManagementPath path, object options) : base(path.ClassName, "__CLASS", path.ClassName) { }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject(Convert.ToString(this["__CLASS"]), "InstanceID", Guid.NewGuid().ToString());
        }

        /// <summary>The host has one instance of each of its services.</summary>
        public ManagementObjectCollection GetInstances()
        {
            string name = Convert.ToString(this["__CLASS"]);
            return new ManagementObjectCollection(name.EndsWith("Service") ? new[] { new ManagementObject(name, "Name", name) } : new ManagementObject[0]);
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;

        /// <summary>
        /// The scope is ignored here and in the next constructor, and there is no query validation
        /// until Get.
        /// </summary>
        public ManagementObjectSearcher(string scope, string query) { this.query = query; }
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.query = query.QueryString; }

        public ManagementObjectCollection Get()
        {
            Match assoc = Regex.Match(query, @"^\s*ASSOCIATORS\s+OF\s+\{(.*)\}\s+WHERE\s+AssocClass\s*=\s*(\w+)", RegexOptions.IgnoreCase);
            if (assoc.Success)
            {
                bool hostedBy = assoc.Groups[2].Value.Equals("Msvm_HostedDependency", StringComparison.OrdinalIgnoreCase)
                    && assoc.Groups[1].Value == HostFolder.HostSystem().Path.Path;
                return new ManagementObjectCollection(hostedBy ? HostFolder.VirtualMachines() : new List<ManagementObject>());
            }
            // Only "SELECT * FROM class" with optional equality conditions in single quotes,
            // joined by AND, is understood. Anything else throws, whereas real WQL accepts far
            // more.
            Match select = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.*))?$", RegexOptions.IgnoreCase);
            if (!select.Success)
            {
                throw new ManagementException("Invalid query");
            }
            var conditions = Regex.Matches(select.Groups[2].Value, @"(\w+)\s*=\s*'([^']*)'").Cast<Match>().ToList();
            return new ManagementObjectCollection(HostFolder.All().Where(o =>
                string.Equals(Convert.ToString(o["__CLASS"]), select.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                && conditions.All(c => string.Equals(Convert.ToString(o[c.Groups[1].Value]), c.Groups[2].Value, StringComparison.OrdinalIgnoreCase))));
        }

        public void Dispose() { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public static class ManagementDateTimeConverter
    {
        public static DateTime ToDateTime(string dmtfDate)
        {
            // Only the first 21 characters are parsed, so the UTC offset is dropped. The real
            // converter applies the offset when it builds the local time.
            return DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
        }

        public static string ToDmtfDateTime(DateTime date)
        {
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
        }
    }
}
