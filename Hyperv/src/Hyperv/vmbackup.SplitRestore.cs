/*
 * Restores a VM disk from numbered split files. RestoreVm resets the shared status, then scans a
 * dump folder and queues each split that is ready, while a background consumer writes each queued
 * split into a destination VHDX at an offset derived from its number and then deletes the split
 * file. Discovery and consumption share the splitFiles queue, the newSplitEvent signal, and the
 * queuedSplits and processedSplits collections, which are changed under statusLock; isFailed
 * carries failure between the two threads. CreateNewVM separately builds a Hyper-V VM through
 * PowerShell cmdlets and records which new VHDX file each backup disk maps to. A static helper
 * runs an external program and logs its output and exit code.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using DiscUtils.Vhdx;
using DiscUtils.Streams;
using System.Linq;
namespace Hyperv
{
    public partial class vmbackup
    {
        /// <summary>
        /// backupDisks maps each source disk path to its size in bytes. Returns the new VM's VMId
        /// as a string, or null when any step fails or throws. mappedDisk is filled as each disk is
        /// attached, so after a failure it can already hold entries for disks created earlier.
        /// </summary>
        private string CreateNewVM(Runspace runspace, string vmName, string storagePath, HyperVVMConfig config,
                              Dictionary<string, long> backupDisks, ref Dictionary<string, string> mappedDisk)
        {
            try
            {
                // Create VM folder
                string vmFolder = Path.Combine(storagePath, vmName);
                string vhdFolder = Path.Combine(vmFolder, "Virtual Hard Disks");
                // Creating the "Virtual Hard Disks" subfolder also creates vmFolder, and it does
                // not fail if either folder already exists.
                Directory.CreateDirectory(vhdFolder);

                using (PowerShell ps = PowerShell.Create())
                {
                    ps.Runspace = runspace;

                    // Create VM
                    ps.AddCommand("New-VM")
                        .AddParameter("Name", vmName)
                        .AddParameter("MemoryStartupBytes", config.MemoryMB * 1024 * 1024)
                        .AddParameter("Path", vmFolder)
                        .AddParameter("Generation", config.Generation)
                        .AddParameter("SwitchName", config.NetworkAdapter);

                    // The first object New-VM emits is kept so its VMId can be returned after the
                    // disks are attached; no output means no VM, so null is returned.
                    PSObject vmResult = ps.Invoke().FirstOrDefault();
                    if (vmResult == null) return null;

                    // Configure VM settings
                    ps.Commands.Clear();
                    ps.AddCommand("Set-VM")
                        .AddParameter("VMName", vmName);

                    ps.Invoke();

                    // Create and attach disks
                    foreach (var diskSpec in backupDisks)
                    {
                        string vhdFileName = Path.GetFileNameWithoutExtension(diskSpec.Key);
                        // The new disk keeps the source file's base name with a .vhdx extension.
                        // A numeric suffix is added when that path is already mapped to another source.
                        string vhdPath = Path.Combine(vhdFolder, $"{vhdFileName}.vhdx");
                        // Only paths already used as mappedDisk values are avoided, not files on
                        // disk. For example, if "data.vhdx" is already mapped, the loop tries
                        // "data_1.vhdx", then "data_2.vhdx", and so on until it finds an unused
                        // name.
                        for (int n = 1; mappedDisk.ContainsValue(vhdPath); n++)
                            vhdPath = Path.Combine(vhdFolder, $"{vhdFileName}_{n}.vhdx");

                        // Create VHDX
                        ps.Commands.Clear();
                        // The error stream is cleared before each cmdlet so the Count check after
                        // Invoke sees only that cmdlet's errors.
                        ps.Streams.Error.Clear();
                        ps.AddCommand("New-VHD")
                            .AddParameter("Path", vhdPath)
                            .AddParameter("SizeBytes", diskSpec.Value)
                            .AddParameter("Dynamic", true);
                        ps.Invoke();
                        if (ps.Streams.Error.Count > 0) return null;

                        // Attach to VM
                        ps.Commands.Clear();
                        ps.AddCommand("Add-VMHardDiskDrive")
                            .AddParameter("VMName", vmName)
                            .AddParameter("Path", vhdPath);
                        ps.Invoke();
                        if (ps.Streams.Error.Count > 0) return null;
                        // Dictionary.Add throws if this source path is already a key; the outer
                        // catch then turns that into a null result.
                        mappedDisk.Add(diskSpec.Key, vhdPath);
                    }

                    return vmResult.Properties["VMId"].Value.ToString();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Blocks until the consumer task ends. It throws if processing failed or if fewer than
        /// totalChunksCount splits were restored. Split n is expected in a file whose name ends in
        /// _n and is written at byte n * splitSize of destVhdxPath.
        /// </summary>
        public void RestoreVm(string splitDumpPath, string vmName, string destVhdxPath, int totalChunksCount, long splitSize)
        {
            try
            {
                // Reset status at start
                isFailed = false;
                restoredSplitCount = 0;
                // Leftover state from an earlier run is cleared under the same lock that the
                // scanner and the consumer use.
                lock (statusLock)
                {
                    queuedSplits.Clear();
                    processedSplits.Clear();
                    while (splitFiles.TryDequeue(out SplitItem _)) { }
                    newSplitEvent.Reset();
                }

                writetrace($"Starting restore of VM {vmName} from {splitDumpPath} to {destVhdxPath}");
                // The first scan runs before the consumer starts, so splits already in the folder
                // are queued right away.
                ScanForNewSplits(splitDumpPath, totalChunksCount);

                // Main processing loop
                var consumerTask = Task.Run(() => RestoreSplitConsumer(destVhdxPath, splitSize, totalChunksCount, splitDumpPath));

                // Once a second while the consumer runs, this thread checks for failure and
                // rescans the folder so splits that arrive later are picked up. A scan can block
                // for about five seconds per file that is not ready.
                while (!consumerTask.Wait(1000))
                {
                    if (isFailed) throw new Exception("Restore failed during processing");
                    ScanForNewSplits(splitDumpPath, totalChunksCount);
                }

                // Fast exit if failure occurred
                if (isFailed) throw new Exception("Restore failed during processing (see logs)");

                // Final validation
                if (restoredSplitCount < totalChunksCount)
                    throw new Exception($"Incomplete restore. Processed {restoredSplitCount} of {totalChunksCount} splits");

                writetrace($"Successfully restored VM {vmName} to {destVhdxPath}");
            }
            catch (Exception ex)
            {
                writetrace($"Error restoring VM: {ex.Message}");
                throw;
            }
        }

        private void ScanForNewSplits(string splitDumpPath, int totalChunksCount)
        {
            // Inside this method, splitFiles is the local array of paths and not the shared queue.
            // The pattern matches names such as "disk_3.vhdx" and "disk.vhdx_3".
            var splitFiles = Directory.GetFiles(splitDumpPath, "*.vhdx*");

            foreach (var file in splitFiles)
            {
                EnqueueSplitIfNew(file, totalChunksCount);
            }
        }

        /// <summary>
        /// Errors are logged and not thrown, so one bad file does not stop the scan.
        /// </summary>
        private void EnqueueSplitIfNew(string filePath, int totalChunksCount)
        {
            try
            {
                int splitNum = ExtractSplitNumber(filePath);

                // Validate file index
                if (splitNum < 0 || splitNum >= totalChunksCount)
                    return;

                // The number is claimed before the readiness wait so later scans skip it. A split
                // is queued at most once while its number stays claimed.
                lock (statusLock)
                {
                    if (queuedSplits.Contains(splitNum)) return;
                    queuedSplits.Add(splitNum);
                }

                try
                {
                    WaitForFileReady(filePath);
                }
                catch
                {
                    // Allow the split to be picked up again on a later scan
                    lock (statusLock)
                    {
                        queuedSplits.Remove(splitNum);
                    }
                    throw;
                }

                splitFiles.Enqueue(new SplitItem(splitNum, filePath));
                newSplitEvent.Set();
                writetrace($"Discovered split {splitNum}: {filePath}");
            }
            catch (Exception ex)
            {
                writetrace($"Error processing new split file {filePath}: {ex.Message}");
            }
        }
        /// <summary>
        /// Opening with FileShare.None succeeds only when no other handle is open, and the file
        /// must also be non-empty. Ten tries with 500 ms sleeps give about 5 seconds, and the sleep
        /// runs even after the last failed try.
        /// </summary>
        private void WaitForFileReady(string filePath)
        {
            // Try to open file up to 10 times with 500ms delay
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        if (stream.Length > 0)
                            return;
                    }
                }
                catch (IOException)
                {
                    // Ignore and retry
                }
                Thread.Sleep(500);
            }
            throw new IOException($"File {filePath} not ready after {5000}ms");
        }

        /// <summary>
        /// The destination VHDX is opened once through DiscUtils and kept open for every split. Any
        /// exception sets isFailed, which the waiting RestoreVm loop sees.
        /// </summary>
        private void RestoreSplitConsumer(string destVhdxPath, long splitSize, int totalChunksCount, string splitDumpPath)
        {
            try
            {
                using (var vhdx = new Disk(destVhdxPath, FileAccess.ReadWrite))
                using (var destVhdx = vhdx.Content)
                {
                    while (!isFailed)
                    {
                        // Exit condition checks
                        if (restoredSplitCount >= totalChunksCount && splitFiles.IsEmpty)
                            break;

                        if (!splitFiles.TryDequeue(out SplitItem item))
                        {
                            // The wait is bounded so isFailed and the exit condition are rechecked
                            // at least once a second even without a signal.
                            newSplitEvent.WaitOne(1000);
                            continue;
                        }

                        int splitNumber = item.Number;
                        string splitFilePath = item.Path;
                        writetrace($"Starting restore of split {splitNumber}");

                        bool success = RestoreSplit(splitFilePath, destVhdx, splitNumber, splitSize);

                        if (!success)
                        {
                            isFailed = true;
                            writetrace($"Failed to restore split {splitNumber}");
                            break;
                        }

                        // Update status
                        lock (statusLock)
                        {
                            processedSplits.Add(splitNumber);
                            // The count is taken from processedSplits inside the lock, so it
                            // matches the recorded split numbers.
                            restoredSplitCount = processedSplits.Count;
                        }

                        writetrace($"Completed restore of split {splitNumber} ({restoredSplitCount}/{totalChunksCount})");

                        // Fast cleanup
                        TryDeleteSplit(splitFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                isFailed = true;
                writetrace($"Error in restore consumer: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Copies the whole split file, however long, into the open virtual disk content. Returns
        /// false only when an exception is caught.
        /// </summary>
        private bool RestoreSplit(string splitFilePath, SparseStream destVhdx, int splitNumber, long splitSize)
        {
            try
            {
                // The copy is done in 384 KiB chunks.
                const int bufferSize = 384 * 1024;
                byte[] buffer = new byte[bufferSize];

                using (FileStream splitFile = File.OpenRead(splitFilePath))
                {
                    // splitNumber is promoted to long before the multiply. For example, split 3
                    // with a splitSize of 1073741824 starts at byte 3221225472.
                    long offset = splitNumber * splitSize;
                    long remaining = splitFile.Length;

                    destVhdx.Seek(offset, SeekOrigin.Begin);

                    while (remaining > 0 && !isFailed)
                    {
                        int readSize = (int)Math.Min(buffer.Length, remaining);
                        int bytesRead = splitFile.Read(buffer, 0, readSize);

                        // A read of zero bytes means the file ended early, and the copy stops.
                        if (bytesRead == 0) break;

                        destVhdx.Write(buffer, 0, bytesRead);
                        remaining -= bytesRead;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                writetrace($"Error restoring split {splitNumber} from {splitFilePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// A failed delete is only logged, because the split's data has already been written.
        /// </summary>
        private void TryDeleteSplit(string filePath)
        {
            try
            {
                File.Delete(filePath);
                writetrace($"Deleted processed split: {Path.GetFileName(filePath)}");
            }
            catch (Exception ex)
            {
                writetrace($"Warning: Could not delete split {Path.GetFileName(filePath)}: {ex.Message}");
            }
        }

        /// <summary>
        /// For "disk_7.vhdx", the name without its extension is "disk_7", so the result is 7. For
        /// "disk.vhdx_7", the extension is ".vhdx_7", which leaves "disk" with no underscore, so
        /// the fallback parses the "7" after the last underscore in the full file name. Any name
        /// with no trailing number gives -1, and the caller then ignores that file.
        /// </summary>
        private int ExtractSplitNumber(string filePath)
        {
            try
            {
                string filename = Path.GetFileName(filePath);
                string nameWithoutExt = Path.GetFileNameWithoutExtension(filePath);

                // Try via '_' suffix
                int lastUnderscore = nameWithoutExt.LastIndexOf('_');
                if (lastUnderscore >= 0 &&
                    int.TryParse(nameWithoutExt.Substring(lastUnderscore + 1), out int num))
                {
                    return num;
                }

                // Fallback: extension split
                int extIndex = filename.LastIndexOf('_');
                // The extIndex < Length - 1 check makes sure at least one character follows the
                // underscore.
                if (extIndex >= 0 && extIndex < filename.Length - 1 &&
                    int.TryParse(filename.Substring(extIndex + 1), out num))
                {
                    return num;
                }

                return -1;
            }
            catch { return -1; }
        }
        /// <summary>
        /// Runs an external program, waits for it to exit and logs what it wrote. Failures to start
        /// or run it are logged and not thrown.
        /// </summary>
        public static void executecancel_restore(String exepath, String strcmdline, Boolean ignorecancelcheck)
        {
            try
            {
                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = exepath,
                        Arguments = strcmdline,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };

                StringBuilder outputBuilder = new StringBuilder();
                StringBuilder errorBuilder = new StringBuilder();

                process.OutputDataReceived += (sender, args) =>
                {
                    if (args.Data != null)
                        outputBuilder.AppendLine(args.Data);
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    if (args.Data != null)
                        errorBuilder.AppendLine(args.Data);
                };

                process.Start();
                // Both redirected streams are read asynchronously, so the child process cannot
                // block on a full output or error pipe while this method waits for it to exit.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // When output is read asynchronously, the parameterless WaitForExit also waits for
                // both streams to reach their end, so the builders are complete before they are
                // read.
                process.WaitForExit();

                string output = outputBuilder.ToString();
                string error = errorBuilder.ToString();
                writetrace("New Process:" + exepath + "Output:" + output + "Error:" + error + " value: " + Convert.ToString(process.ExitCode));
            }
            catch (Exception ex)
            {
                writetrace("Error in executeprocess" + ex.ToString());
            }
        }
    }
    
}
