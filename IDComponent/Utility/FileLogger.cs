using Newtonsoft.Json;

namespace IDComponent.Utility
{
    /// <summary>Writes a record (license checks and the like) as a JSON line to IBCOMMON\records_log.txt.</summary>
    public static class FileLogger
    {
        public static void LogToFile(object record)
        {
            Util util = new Util(Util.GetLocalPath(), string.Empty);
            util.WriteFile_Append(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), "records_log.txt",
                JsonConvert.SerializeObject(record) + System.Environment.NewLine, new System.Text.UTF8Encoding(false));
        }
    }
}
