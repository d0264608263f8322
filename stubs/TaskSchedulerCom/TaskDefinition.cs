// Stand-in for the Task Scheduler 2.0 COM task definition interfaces (ITaskDefinition, ITrigger,
// IExecAction and the parts they hold): plain objects that the store below saves and loads.
using System.Collections.Generic;

namespace TaskScheduler
{
    public interface ITaskDefinition
    {
        RegistrationInfo RegistrationInfo { get; }
        TaskSettings Settings { get; }
        Principal Principal { get; }
        TriggerCollection Triggers { get; }
        ActionCollection Actions { get; }
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }
        string Id { get; set; }
        string StartBoundary { get; set; }
        RepetitionPattern Repetition { get; }
    }

    public interface IAction
    {
        string Id { get; set; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    public class TaskDefinition : ITaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public Principal Principal { get; } = new Principal();
        public TriggerCollection Triggers { get; } = new TriggerCollection();
        public ActionCollection Actions { get; } = new ActionCollection();
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
    }

    public class TaskSettings
    {
        public int Priority { get; set; } = 7;
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public string ExecutionTimeLimit { get; set; } = "PT72H";
        public bool RunOnlyIfNetworkAvailable { get; set; }
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; } = _TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;
    }

    public class Principal
    {
        public string UserId { get; set; }
        public _TASK_LOGON_TYPE LogonType { get; set; }
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public class RepetitionPattern
    {
        public string Interval { get; set; }
    }

    public class Trigger : ITrigger
    {
        public Trigger(_TASK_TRIGGER_TYPE2 type)
        {
            Type = type;
        }

        public _TASK_TRIGGER_TYPE2 Type { get; }
        public string Id { get; set; }
        public string StartBoundary { get; set; }
        public RepetitionPattern Repetition { get; } = new RepetitionPattern();
    }

    public class ExecAction : IExecAction
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
    }

    public class TriggerCollection : List<ITrigger>
    {
        /// <summary>
        /// Every trigger type gives the same plain trigger; the real collection returns a trigger
        /// of the requested kind with its own properties, such as a daily trigger's interval.
        /// </summary>
        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            var trigger = new Trigger(type);
            Add(trigger);
            return trigger;
        }
    }

    public class ActionCollection : List<IAction>
    {
        /// <summary>
        /// The type is ignored and every new action is an exec action; the real collection creates
        /// an action of the requested type.
        /// </summary>
        public IAction Create(_TASK_ACTION_TYPE type)
        {
            var action = new ExecAction();
            Add(action);
            return action;
        }
    }
}
