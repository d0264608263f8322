/*
 * Names the actions id_healthcheck can run, as the first command-line argument, and wraps the
 * selected one in an input object.
 */
using TaskScheduler;

namespace TaskScheduler
{
    //Determines which mode the id_healthcheck has to be run with.
    public enum BriveDorHealthCheckMode
    {
        restartService = 0,
        create_schedule = 1,
        delete_schedule = 2,
        start_valvoTro = 3,
        start_startidwservice = 4,

        create_scheduleforautoupdate = 5,
        delete_scheduleforautoupdate = 6,
    }
    public class BriveDorHealthCheckInputDetails
    {
        public BriveDorHealthCheckMode Mode { get; set; }
    }
}
