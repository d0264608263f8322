using System.Collections.Generic;

namespace IDComponent.TCP
{
    public partial class AdvanceBackupResponse
    {
        /// <summary>
        /// Database names of a GetDatabaseList answer (without sizes).
        /// </summary>
        public List<string> SimpleDBList { get; set; }
    }
}
