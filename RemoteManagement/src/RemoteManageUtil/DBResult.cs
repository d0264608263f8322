/*
 * Outcome of one database call: a success flag plus the decoded reply or an error code.
 */
using System.ComponentModel;
namespace RemoteManagement.RemoteManageUtil {
    public class DBResult {
        [DefaultValue(false)]
        public bool Status { get; set; }
        public object Data { get; set; }
    }
}
