using IDComponent.Utility;

namespace Client.Utility
{
    public partial class GlobalOperation
    {
        /// <summary>
        /// Sets up an engine operation of type opType: its temp folder, its args, output and error
        /// files (named after name, made unique in the application folder) and four retries.
        /// </summary>
        public void PrepareOperation(Util objUtil, string opType, string name)
        {
            OpType = opType;
            sLocalTemp = Util.CurrentUser(sAppPath) + "\\IDTEMP";
            objUtil.VerifyAndReassignFileName(sAppPath, name + "_args", ".txt", out sArgsFile);
            objUtil.VerifyAndReassignFileName(sAppPath, "OutputFile_" + name, ".txt", out sOutputLog);
            objUtil.VerifyAndReassignFileName(sAppPath, "ErrorFile_" + name, ".txt", out sErrorLog);
            nTotRetryCount = 4;
        }
    }
}
