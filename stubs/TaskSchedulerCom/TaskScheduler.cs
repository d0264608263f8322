// Stand-in for the Task Scheduler 2.0 COM service (TaskScheduler coclass, ITaskFolder, IRegisteredTask),
// which exists on Windows only. Registered tasks are kept as XML files in a local store: the folder named
// by the environment variable TASKSCHEDULER_STANDIN_STORE, else <CommonApplicationData>/TaskSchedulerStandIn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    /// <summary>
    /// Nothing here runs a task: triggers never fire and actions never start, unlike the real
    /// service.
    /// </summary>
    public class TaskScheduler
    {
        private string storeRoot;

        public bool Connected => storeRoot != null;

        /// <summary>
        /// All four arguments are ignored and only a local store is opened; the real service
        /// connects to the named computer with the given credentials, or the local one by default.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
            var root = Environment.GetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskSchedulerStandIn");
            }

            Directory.CreateDirectory(root);
            storeRoot = root;
        }

        public TaskFolder GetFolder(string path)
        {
            if (!Connected)
            {
                throw new InvalidOperationException("The task scheduler is not connected.");
            }

            var relative = path.Trim('\\').Replace('\\', Path.DirectorySeparatorChar);
            var folder = Path.Combine(storeRoot, relative);
            if (!Directory.Exists(folder))
            {
                throw new FileNotFoundException("The folder does not exist.", path);
            }

            return new TaskFolder(path, folder);
        }

        public ITaskDefinition NewTask(int flags)
        {
            return new TaskDefinition();
        }
    }

    public class TaskFolder
    {
        private readonly string directory;

        internal TaskFolder(string path, string directory)
        {
            Path = path;
            this.directory = directory;
        }

        public string Path { get; }

        public RegisteredTask GetTask(string name)
        {
            var file = TaskFile(name);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            }

            return new RegisteredTask(name, Path, TaskStore.Load(file));
        }

        /// <summary>
        /// The flags are ignored, so hidden tasks are listed too; the real folder leaves them out
        /// unless TASK_ENUM_HIDDEN (1) is passed.
        /// </summary>
        public List<RegisteredTask> GetTasks(int flags)
        {
            return Directory.GetFiles(directory, "*.xml")
                .Select(file => new RegisteredTask(System.IO.Path.GetFileNameWithoutExtension(file), Path, TaskStore.Load(file)))
                .ToList();
        }

        public void DeleteTask(string name, int flags)
        {
            var file = TaskFile(name);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            }

            File.Delete(file);
        }

        /// <summary>
        /// The password and the security descriptor are ignored; the real service keeps the
        /// password for a password logon and applies the descriptor to the task.
        /// </summary>
        public RegisteredTask RegisterTaskDefinition(string name, ITaskDefinition definition, int flags, object userId,
            object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            var file = TaskFile(name);
            var exists = File.Exists(file);
            if (exists && (flags & (int)_TASK_CREATION.TASK_UPDATE) == 0)
            {
                throw new IOException("Cannot create a file when that file already exists.");
            }

            if (!exists && (flags & (int)_TASK_CREATION.TASK_CREATE) == 0)
            {
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            }

            definition.Principal.UserId = userId as string;
            definition.Principal.LogonType = logonType;
            if ((flags & (int)_TASK_CREATION.TASK_VALIDATE_ONLY) == 0)
            {
                TaskStore.Save(file, definition);
            }

            return new RegisteredTask(name, Path, definition);
        }

        private string TaskFile(string name)
        {
            return System.IO.Path.Combine(directory, name + ".xml");
        }
    }

    public class RegisteredTask
    {
        internal RegisteredTask(string name, string folderPath, ITaskDefinition definition)
        {
            Name = name;
            Path = folderPath.TrimEnd('\\') + "\\" + name;
            Definition = definition;
        }

        public string Name { get; }
        public string Path { get; }
        public ITaskDefinition Definition { get; }
    }

    /// <summary>
    /// The files use their own simple layout, not the Task Scheduler task schema, so only this
    /// store can read them, and anything not modelled here is lost.
    /// </summary>
    internal static class TaskStore
    {
        public static void Save(string file, ITaskDefinition d)
        {
            var xml = new XElement("Task",
                new XElement("RegistrationInfo",
                    new XAttribute("Author", d.RegistrationInfo.Author ?? ""),
                    new XAttribute("Description", d.RegistrationInfo.Description ?? ""),
                    new XAttribute("Date", d.RegistrationInfo.Date ?? "")),
                new XElement("Principal",
                    new XAttribute("UserId", d.Principal.UserId ?? ""),
                    new XAttribute("LogonType", d.Principal.LogonType),
                    new XAttribute("RunLevel", d.Principal.RunLevel)),
                new XElement("Settings",
                    new XAttribute("Priority", d.Settings.Priority),
                    new XAttribute("Enabled", d.Settings.Enabled),
                    new XAttribute("Hidden", d.Settings.Hidden),
                    new XAttribute("ExecutionTimeLimit", d.Settings.ExecutionTimeLimit ?? ""),
                    new XAttribute("RunOnlyIfNetworkAvailable", d.Settings.RunOnlyIfNetworkAvailable),
                    new XAttribute("MultipleInstances", d.Settings.MultipleInstances)),
                new XElement("Triggers", d.Triggers.Select(t => new XElement("Trigger",
                    new XAttribute("Type", t.Type),
                    new XAttribute("Id", t.Id ?? ""),
                    new XAttribute("StartBoundary", t.StartBoundary ?? ""),
                    new XAttribute("Interval", t.Repetition.Interval ?? "")))),
                new XElement("Actions", d.Actions.OfType<IExecAction>().Select(a => new XElement("Exec",
                    new XAttribute("Id", a.Id ?? ""),
                    new XAttribute("Path", a.Path ?? ""),
                    new XAttribute("Arguments", a.Arguments ?? "")))));
            xml.Save(file);
        }

        public static ITaskDefinition Load(string file)
        {
            var xml = XElement.Load(file);
            var d = new TaskDefinition();
            var info = xml.Element("RegistrationInfo");
            d.RegistrationInfo.Author = (string)info.Attribute("Author");
            d.RegistrationInfo.Description = (string)info.Attribute("Description");
            d.RegistrationInfo.Date = (string)info.Attribute("Date");
            var principal = xml.Element("Principal");
            d.Principal.UserId = (string)principal.Attribute("UserId");
            d.Principal.LogonType = (_TASK_LOGON_TYPE)Enum.Parse(typeof(_TASK_LOGON_TYPE), (string)principal.Attribute("LogonType"));
            d.Principal.RunLevel = (_TASK_RUNLEVEL)Enum.Parse(typeof(_TASK_RUNLEVEL), (string)principal.Attribute("RunLevel"));
            var settings = xml.Element("Settings");
            d.Settings.Priority = (int)settings.Attribute("Priority");
            d.Settings.Enabled = (bool)settings.Attribute("Enabled");
            d.Settings.Hidden = (bool)settings.Attribute("Hidden");
            d.Settings.ExecutionTimeLimit = (string)settings.Attribute("ExecutionTimeLimit");
            d.Settings.RunOnlyIfNetworkAvailable = (bool)settings.Attribute("RunOnlyIfNetworkAvailable");
            d.Settings.MultipleInstances = (_TASK_INSTANCES_POLICY)Enum.Parse(typeof(_TASK_INSTANCES_POLICY), (string)settings.Attribute("MultipleInstances"));
            foreach (var t in xml.Element("Triggers").Elements())
            {
                var trigger = d.Triggers.Create((_TASK_TRIGGER_TYPE2)Enum.Parse(typeof(_TASK_TRIGGER_TYPE2), (string)t.Attribute("Type")));
                trigger.Id = (string)t.Attribute("Id");
                trigger.StartBoundary = (string)t.Attribute("StartBoundary");
                trigger.Repetition.Interval = (string)t.Attribute("Interval");
            }

            foreach (var a in xml.Element("Actions").Elements())
            {
                var action = (IExecAction)d.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                action.Id = (string)a.Attribute("Id");
                action.Path = (string)a.Attribute("Path");
                action.Arguments = (string)a.Attribute("Arguments");
            }

            return d;
        }
    }
}
