/*
 * Copies one progress snapshot into the Hyper-V restore tab's shared progress view model, turning
 * text fields into a percentage, file counts and a file name, and switching its restore fields on.
 */
namespace BriveDor.ViewModels.Restore
{
    internal partial class RestoreProgressViewModel
    {
        /// <summary>
        /// Writes Hyper-V restore progress to the Hyper-V restore tab's progress instance, as
        /// FillVmwareRestoreProgress does for VMware.
        /// </summary>
        internal void FillHyperVRestoreProgress(ViewModels.Utility.AttributeDetails fAttributes)
        {
            try
            {
                // The target is fetched through the singleton on each call, so every update lands
                // on the same tab instance.
                ServerBackup.CommonControls.ServerBackupProgressViewModel progress = ServerBackup.Hyperv.HyperVControlViewModel.Instance.HyperVRestoreVM.HyperVRestoreProgressInstance;
                if (!string.IsNullOrEmpty(fAttributes.FileTotalElapse))
                    progress.ElapsedTime = fAttributes.FileTotalElapse;
                // An empty value gives 0. A non-integer such as "12.5" makes int.Parse throw; the
                // catch logs it, and the fields after this one keep their old values.
                int percent = string.IsNullOrEmpty(fAttributes.FileTotalPercentage) ? 0 : int.Parse(fAttributes.FileTotalPercentage);
                progress.ProgressPercent = percent.ToString() + '%';
                progress.ProgressBarValue = percent;
                progress.EstimatedTimeLeft = string.IsNullOrEmpty(fAttributes.FileTotalLeft) ? "Calculating..." : fAttributes.FileTotalLeft;
                // The count gets its size in parentheses when one is known: 10 with "5 MB" gives
                // "10 (5 MB)", and 10 with an empty size gives "10".
                progress.CompletedFiles = fAttributes.FileBackedupFilesCount.ToString() + (string.IsNullOrEmpty(fAttributes.FileCompletedSize) ? string.Empty : " (" + fAttributes.FileCompletedSize + ")");
                progress.RemainingFiles = fAttributes.FileRemainingFilesCount.ToString() + (string.IsNullOrEmpty(fAttributes.FileRemainingSize) ? string.Empty : " (" + fAttributes.FileRemainingSize + ")");
                // An empty name leaves the previous one shown; slashes become backslashes before
                // formatting.
                if (!string.IsNullOrEmpty(fAttributes.FileName))
                    progress.FileName = ViewModels.Utility.ViewModelUtility.FormatFileName(fAttributes.FileName.Replace("/", "\\"));
                progress.IsProgressPercentVisible = progress.IsElapsedTimeVisible = progress.IsEstimatedTimeLeftVisible = true;
                progress.IsCompletedRemainingFilesVisible = progress.IsRemainingFilesVisible = true;
                // Marks the view as showing a restore, not a backup.
                progress.IsBackupProgress = false;
            }
            catch (System.Exception exp)
            { ObjUtil.Write_UITrace("Error in RestoreViewModel.FillHyperVRestoreProgress: " + exp.Message); }
        }
    }
}
