// Stand-in for Windows PowerShell 5.1's System.Management.Automation.RunspaceInvoke, which the
// PowerShellStandard reference package does not carry: runs a script in the given runspace.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class RunspaceInvoke : IDisposable
    {
        private readonly Runspace runspace;

        public RunspaceInvoke(Runspace runspace)
        {
            this.runspace = runspace;
        }

        public Collection<PSObject> Invoke(string script)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = runspace;
                ps.AddScript(script);
                return ps.Invoke();
            }
        }

        public void Dispose()
        {
        }
    }
}
