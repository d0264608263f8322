/*
 * Runs one page of a search inside a wim version. Execute makes the output folder and fills an
 * EVSAPIParameters with the search window, key file, results file and terminate file. It passes
 * the wim, its last image index and the reference wims as extra arguments, then hands everything
 * to EVSOperations.EVS_API_EXECUTE, whose result becomes IsExecutionSuccess. The constructor only
 * stores values and derives OutputPath, so Execute is the one step that touches the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IDComponent.BackupRestore;
using IDComponent.Utility;

namespace IDComponent.Wimlib
{
    /// <summary>
    /// Searches one page of a wim version through the engine: the wim file (with its reference
    /// wims) is the source, the results land in OutputPath\SearchResults.txt.
    /// </summary>
    public class WimlibSearchCommand
    {
        private readonly string wimFilePath;
        private readonly string lastIndex;
        private readonly string searchText;
        private readonly string searchPath;
        private readonly string keyFolder;
        private readonly int start;
        private readonly long limit;
        private readonly List<string> refWims;
        private readonly bool fromPrev;
        private readonly string terminateFile;

        /// <summary>
        /// False until Execute has run and the engine call has returned true.
        /// </summary>
        public bool IsExecutionSuccess { get; private set; }

        public string OutputPath { get; }

        public WimlibSearchCommand(string wimFilePath, string lastIndex, string searchText, string searchPath, string keyFolder, int start, long limit, List<string> refWims, bool fromPrev, string terminateFile)
        {
            this.wimFilePath = wimFilePath;
            this.lastIndex = lastIndex;
            this.searchText = searchText;
            this.searchPath = searchPath;
            this.keyFolder = keyFolder;
            this.start = start;
            this.limit = limit;
            this.refWims = refWims ?? new List<string>();
            this.fromPrev = fromPrev;
            this.terminateFile = terminateFile;
            // OutputPath is a sibling of the key folder: keyFolder C:\X\Keys gives
            // C:\X\Search\Output, while C:\X\Keys\ with a trailing separator gives
            // C:\X\Keys\Search\Output.
            this.OutputPath = Path.Combine(Path.GetDirectoryName(keyFolder ?? string.Empty) ?? string.Empty, "Search", "Output");
        }

        public void Execute()
        {
            // Made first so that the results file set below has a folder; an existing folder is
            // left as it is.
            Directory.CreateDirectory(this.OutputPath);
            EVSAPIParameters p = new EVSAPIParameters();
            p.objGlobal = new EVSGlobals();
            p.sLocalTemp = string.Empty;
            p.sOutputFile = Path.Combine(this.OutputPath, "SearchResults.txt");
            p.sTerminateFile = this.terminateFile;
            p.sPvtKey = Path.Combine(this.keyFolder ?? string.Empty, WimlibConfigHelper.PVTKEY_FILE);
            p.sSourcePath = (this.searchPath ?? "/").TrimEnd('/', '\\') + "/" + this.searchText;
            p.strucSearch.search = true;
            p.strucSearch.nStartVal = this.start;
            p.strucSearch.nMaxLimit = this.limit;
            p.strucOptType.wimsearch = true;
            // The wim, its last image index and the reference wims go to the engine as extra
            // arguments; paging back keeps the same window the caller already moved.
            p.sExtraArgs = "--wim=\"" + this.wimFilePath + "\" --wim-index=" + this.lastIndex
                + (this.refWims.Count > 0 ? " --ref-wims=\"" + string.Join(";", this.refWims) + "\"" : string.Empty)
                + (this.fromPrev ? " --reverse" : string.Empty);
            EVSOperations ops = new EVSOperations(this.OutputPath, AppDomain.CurrentDomain.BaseDirectory, false);
            this.IsExecutionSuccess = ops.EVS_API_EXECUTE(p, true);
        }
    }
}
