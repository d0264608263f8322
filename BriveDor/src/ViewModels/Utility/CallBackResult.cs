using System;
using System.Threading;
using Client.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>
    /// Result handed to an AsyncCallback when a listing of Path through the engine has finished:
    /// the operation's parameters and whether it succeeded.
    /// </summary>
    public class CallBackResult : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(true);

        public CallBackResult(GlobalOperation globalOperation, string path)
        {
            GlobalOp = globalOperation;
            Path = path;
        }

        public GlobalOperation GlobalOp { get; }

        public string Path { get; }

        public bool IsSuccess { get; set; }

        public object AsyncState => Path;

        public WaitHandle AsyncWaitHandle => done;

        public bool CompletedSynchronously => true;

        public bool IsCompleted => true;
    }
}
