namespace Client.ClientEVSOperations
{
    public partial class ExecuteThread
    {
        /// <summary>
        /// The activity log's record of a backup or restore that the service ran: WriteLog reads the
        /// engine output that the service left in the job's temp folder (sLocalTemp, sOutputLog) and
        /// is given the job's result: a failed job is logged as failed, with the service's errors.
        /// </summary>
        partial void WriteJobLog(string errors)
        {
            new BriveDor.ViewModels.Utility.WriteLog().OperationWriteLog(this.objUtil, this.jobEngine, this.jobStart, failure: this.THREAD_ENGINE_ERROR ? errors ?? string.Empty : null);
        }
    }
}
