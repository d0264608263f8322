/*
 * Wraps one recent file's path for a list, exposing its file name and a command that opens it
 * through the shell.
 */
using System.Diagnostics;
using System.IO;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;

namespace LorsaRel.ViewModels
{
    /// <summary>One recently synced file in the tray's list; clicking it opens the file.</summary>
    public class RecentFileViewModel : BaseViewModel
    {
        public RecentFileViewModel(string fullPath)
        {
            FullPath = fullPath;
            OpenFileCommand = new RelayCommand(o =>
            {
                // A string command parameter overrides FullPath. A path that no longer exists as a
                // file or folder is ignored and starts no process.
                string path = o as string ?? FullPath;
                if (File.Exists(path) || Directory.Exists(path))
                    Process.Start(path);
            });
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public RelayCommand OpenFileCommand { get; }
    }
}
