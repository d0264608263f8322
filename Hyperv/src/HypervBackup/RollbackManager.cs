using System;
using System.Collections.Generic;

namespace HypervBackup
{
    /// <summary>
    /// Represents a single rollback step.
    /// </summary>
    public class RollbackStep
    {
        /// <summary>
        /// Gets the name of the rollback step.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the action to perform for rollback.
        /// </summary>
        public Action Action { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RollbackStep"/> class.
        /// </summary>
        public RollbackStep(string name, Action action)
        {
            // Neither argument is checked here, so a step may carry a null name or action;
            // Register rejects only a null action.
            Name = name;
            Action = action;
        }
    }

    /// <summary>
    /// Manages rollback actions in reverse order for graceful recovery from errors.
    /// </summary>
    public class RollbackManager
    {
        // Stack to store rollback actions in the order they were registered
        private readonly Stack<RollbackStep> _rollbackActions = new Stack<RollbackStep>();

        // List to store errors which occur during rollback
        private readonly List<string> _errors = new List<string>();

        // Flag to ensure rollback runs only once
        private bool _hasRolledBack = false;

        /// <summary>
        /// Registers a rollback action with a descriptive name.
        /// </summary>
        public void Register(string name, Action rollbackStep)
        {
            if (rollbackStep == null)
            {
                throw new ArgumentNullException(nameof(rollbackStep));
            }

            // Pushing onto a stack makes the most recently registered step run first during
            // Rollback.
            _rollbackActions.Push(new RollbackStep(name, rollbackStep));
        }

        /// <summary>
        /// Performs all registered rollback steps in reverse order (LIFO).
        /// Each rollback step is executed exactly once.
        /// </summary>
        public void Rollback()
        {
            // A second call does nothing until Clear resets the flag, so no step or service start
            // is repeated.
            if (_hasRolledBack)
            {
                return;
            }

            int step = 0;
            while (_rollbackActions.Count > 0)
            {
                // The step is popped before it runs, so a step that throws is dropped and never
                // retried.
                RollbackStep rollbackStep = _rollbackActions.Pop();
                try
                {
                    // Numbering starts at 1 with the last registered step and counts up as older
                    // steps run.
                    Hyperv.vmbackup.writetrace($"[Rollback] Step {++step}: {rollbackStep.Name} - started.");
                    rollbackStep.Action.Invoke();
                    Hyperv.vmbackup.writetrace($"[Rollback] Step {step}: {rollbackStep.Name} - succeeded.");
                }
                catch (Exception ex)
                {
                    // A failing step is recorded and the loop goes on, so later steps still run.
                    _errors.Add($"Rollback step '{rollbackStep.Name}' failed: {ex.Message}");
                    Hyperv.vmbackup.writetrace($"[Rollback] Step {step}: {rollbackStep.Name} - failed: {ex.Message}");
                }
            }

            try
            {
                // The service start is attempted after every step has been popped, even when no
                // steps were registered or some failed.
                Hyperv.vmbackup.executecancel_restore("net.exe", "start vmms", true);
            }
            catch (Exception vmmsEx)
            {
                _errors.Add($"VMMS failed: {vmmsEx.Message}");
                Hyperv.vmbackup.writetrace($"VMMS - failed: {vmmsEx.Message}");
            }

            // Set after the service start attempt, so Rollback runs in full at most once between
            // calls to Clear.
            _hasRolledBack = true;
        }

        /// <summary>
        /// Gets a value indicating whether any errors occurred during rollback.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;

        /// <summary>
        /// Gets a read-only list of errors that occurred during rollback.
        /// </summary>
        public IList<string> RollbackErrors => _errors.AsReadOnly();

        /// <summary>
        /// Gets all error details concatenated as a string.
        /// </summary>
        public string RollbackErrorsString
        {
            get
            {
                string head = string.Empty;
                if (_errors.Count > 0)
                {
                    foreach (string str in _errors)
                    {
                        // Messages are joined with no separator between them.
                        head += str;
                    }
                }

                return head;
            }
        }

        /// <summary>
        /// Clears all registered rollback actions and errors, resetting the manager to its initial state.
        /// </summary>
        public void Clear(bool logAcions = false)
        {
            if (_rollbackActions.Count > 0)
            {
                Hyperv.vmbackup.writetrace($"[Rollback] Clear called, but rollback actions still exist. Actions in Bucket: {_rollbackActions.Count}");
                // Pending steps run only when logAcions is true; otherwise they are discarded
                // without running.
                if (logAcions)
                {
                    Hyperv.vmbackup.writetrace($"[Rollback] Actions in Bucket, as Cancel was received: {_rollbackActions.Count}");
                    // Any errors from this rollback are wiped by the _errors.Clear below, so
                    // HasErrors reads false once Clear returns.
                    Rollback();
                }
            }
            _rollbackActions.Clear();
            _errors.Clear();
            // Resetting the flag lets the same manager be used for another backup run.
            _hasRolledBack = false;
        }
    }
}
