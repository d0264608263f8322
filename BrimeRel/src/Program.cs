/*
 * Declares a static Main1 that accepts arguments and does nothing.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using IDComponent;

namespace BrimeRel
{
    class Program
    {
        static void Main1(string[] args)
        {
        }
    }
}
