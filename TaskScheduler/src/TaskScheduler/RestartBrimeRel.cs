/*
 * Entry point: builds a HealthCheck and passes it the command-line arguments along with the paths
 * it resolved in its own constructor.
 */
using System.Threading.Tasks;
using IDComponent.AppResource;
using IDComponent.Utility;
using TorlaRio;

namespace TaskScheduler
{
    class RestartBrimeRel
    {
        public static Util objUtil;

        static void Main(string[] args)
        {
            HealthCheck objHealthCheck = new HealthCheck();
            objHealthCheck.ExecuteHealthCheck(args, objHealthCheck.ExePath, objHealthCheck.LocalPath);
        }
    }
}
