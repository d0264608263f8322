/*
 * Reads and writes appSettings keys in external .NET configuration files named by path. Access is
 * serialized across processes by a named mutex derived from the file's full path, and within the
 * process by one shared reader-writer lock, always taking the mutex first. Reads try a per-process
 * cache keyed by the lowercased full path, which counts as current only while the file's last
 * write time equals the time recorded when the entry was filled; otherwise the file is opened
 * through ConfigurationManager, the cache is refilled and the key looked up. Writes save the key
 * or keys, update the cache and copy the file to a sibling .bak file, which is copied back when
 * the file cannot be parsed. Read reports missing paths, missing keys and failures as the text of
 * ConfigurationKey.NoFileorKey rather than as exceptions.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Sync
{
    /// <summary>
    /// Every member but WriteDictionary is static, so the cache, the lock and the mutex naming are
    /// shared by all callers in the process; WriteDictionary needs an instance but works on the
    /// same static state.
    /// </summary>
    internal class MainReaderWriterofConfigurationFiles
    {
        /// <summary>
        /// How long AcquireConfigMutex waits, in milliseconds, for another thread or process to
        /// release the file's mutex; after 10 seconds the caller skips its read or write instead of
        /// blocking further.
        /// </summary>
        private const int ConfigMutexTimeoutMs = 10000;
        /// <summary>
        /// Serves as both key and value of the appSettings entry that EnsureUnicodeConfigMarker
        /// keeps in each file that Write or WriteDictionary opens.
        /// </summary>
        private const string UnicodeConfigMarkerKey = "©";

        /// <summary>
        /// Per-process in-memory cache: normalized path -> cached config.
        /// Invalidated when file modify time changes; invalidated by any process after Write/WriteDictionary/Restore.
        /// </summary>
        private class CachedConfigData
        {
            /// <summary>
            /// Snapshot of the appSettings keys and values, compared ordinally, so key lookups are
            /// case-sensitive even though the cache's path keys are not.
            /// </summary>
            public System.Collections.Generic.SortedDictionary<string, string> Settings { get; set; }
            /// <summary>
            /// The file's last write time when the snapshot was taken or last merged;
            /// TryGetFromCache discards the entry when the file's current time differs from it by
            /// any amount.
            /// </summary>
            public System.DateTime LastFileWriteTimeUtc { get; set; }
        }

        // Reader-Writer lock to prevent concurrent read/write conflicts across threads in the same process
        private static readonly ReaderWriterLockSlim _configLock = new ReaderWriterLockSlim();

        // In-process cache: one load per file until this process calls invalidate/update
        private static readonly System.Collections.Generic.Dictionary<string, CachedConfigData> _configCache =
            new System.Collections.Generic.Dictionary<string, CachedConfigData>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards _configCache only; it is separate from _configLock so Read can consult the cache
        /// before taking the mutex or the reader-writer lock, and each cache helper takes it around
        /// its reads and changes of the dictionary.
        /// </summary>
        private static readonly object _cacheLock = new object();

        /// <summary>
        /// Acquires a named cross-process lock for a config file path.
        /// Callers are responsible for disposing the returned mutex.
        /// </summary>
        private static Mutex AcquireConfigMutex(string configFilePath)
        {
            // An empty path gets no mutex; callers treat the null result the same as a timeout and
            // skip their work.
            if (string.IsNullOrEmpty(configFilePath))
            {
                return null;
            }

            Mutex mutex = null;
            try
            {
                // The full path is lowercased so relative paths and paths differing only in letter
                // case map to the same mutex.
                string normalizedPath = Path.GetFullPath(configFilePath).ToLowerInvariant();
                // The Global\ prefix puts the name in the namespace shared by all Windows
                // sessions; the path itself is hashed because backslashes are not allowed in a
                // mutex name beyond the namespace prefix.
                string mutexName = @"Global\SyncConfig_" + GetStableMutexSuffix(normalizedPath);

                // Create a new mutex (initial = false) so the lockOwner is correctly established.
                mutex = new Mutex(false, mutexName);
                // Returns false after 10 seconds, or throws AbandonedMutexException when the
                // previous owner ended without releasing, which still hands ownership to this
                // thread.
                bool acquired = mutex.WaitOne(ConfigMutexTimeoutMs);

                if (acquired)
                {
                    return mutex;
                }

                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Config mutex acquisition timed out ({0}ms) for: {1}", ConfigMutexTimeoutMs, Path.GetFileName(configFilePath)));
                // On timeout the handle is disposed without ReleaseMutex, since this thread never
                // owned it, and null is returned below.
                mutex.Dispose();
            }
            catch (AbandonedMutexException)
            {
                // Abandoned mutexes are still acquired by the current thread/caller.
                return mutex;
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as an invalid path or a denied mutex, is logged and also
                // yields null.
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Config mutex error for {0}: {1}", Path.GetFileName(configFilePath), ex.Message));
            }

            return null;
        }

        private static string GetStableMutexSuffix(string input)
        {
            // Empty input gets a fixed suffix; AcquireConfigMutex never passes an empty path
            // because it returns before hashing.
            if (string.IsNullOrEmpty(input))
            {
                return "00000000";
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                // SHA-256 gives the same bytes for the same path in every process, so all
                // processes derive one mutex name for one file.
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Only the first 4 hash bytes are kept: BitConverter writes them as "1A-2B-3C-4D"
                // and removing the dashes leaves eight hex digits, "1A2B3C4D". Two paths sharing a
                // suffix would share a mutex, which only makes them wait on each other.
                return BitConverter.ToString(hash, 0, 4).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Releases and disposes a config mutex if provided.
        /// </summary>
        private static void ReleaseConfigMutex(Mutex mutex)
        {
            // Null, as returned when acquisition failed, is ignored so callers can pass the result
            // of AcquireConfigMutex through unchanged.
            if (mutex == null)
            {
                return;
            }

            try
            {
                // Must run on the thread that acquired the mutex or it throws; that is logged, and
                // the handle is disposed below in either case.
                mutex.ReleaseMutex();
            }
            catch (System.Exception ex)
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Config mutex release error: {0}", ex.Message));
            }
            finally
            {
                mutex.Dispose();
            }
        }

        /// <summary>
        /// Ensures the © marker key is present in the config's appSettings.
        /// </summary>
        internal static void EnsureUnicodeConfigMarker(Configuration config, bool logOnFailure = false)
        {
            // A null config or a missing appSettings collection is left alone without error.
            if (config == null || config.AppSettings == null || config.AppSettings.Settings == null)
            {
                return;
            }

            try
            {
                var item = config.AppSettings.Settings[UnicodeConfigMarkerKey];
                // IsPresent is false when the entry is not written in this file itself, for
                // example when it is inherited from a parent configuration; such an entry is
                // removed and re-added so the marker is stored in this file.
                if (item == null || !item.ElementInformation.IsPresent)
                {
                    if (item != null)
                    {
                        config.AppSettings.Settings.Remove(UnicodeConfigMarkerKey);
                    }

                    config.AppSettings.Settings.Add(UnicodeConfigMarkerKey, UnicodeConfigMarkerKey);
                    // This save is separate from the caller's own save; Write and WriteDictionary
                    // call this right after opening the file, so their later Save runs on a
                    // configuration that already holds the marker.
                    config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("AppSettings");
                    if (logOnFailure)
                    {
                        ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "Unicode © character added to config successfully.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The first failure is logged only when logOnFailure is set; Write sets it,
                // WriteDictionary does not.
                if (logOnFailure)
                {
                    ConfigLog.Write(TraceWriter.TraceType.CRITICAL, string.Format("Write(): Failed while writing unicode © char: {0}", ex.Message));
                }

                // One unconditional retry removes any existing marker entry, re-adds it and saves
                // again; a second failure is swallowed so the caller's write still goes ahead.
                try
                {
                    if (config.AppSettings.Settings[UnicodeConfigMarkerKey] != null)
                    {
                        config.AppSettings.Settings.Remove(UnicodeConfigMarkerKey);
                    }

                    config.AppSettings.Settings.Add(UnicodeConfigMarkerKey, UnicodeConfigMarkerKey);
                    config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("AppSettings");
                }
                catch (System.Exception retryEx)
                {
                    if (logOnFailure)
                    {
                        ConfigLog.Write(TraceWriter.TraceType.CRITICAL, string.Format("Write(): Unicode © char retry failed: {0}", retryEx.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Gets current process information for logging.
        /// </summary>
        private static string GetProcessInfo()
        {
            // Used only for log lines; the Process object is disposed after its name and id are
            // read, and any failure yields "Unknown" instead of breaking the read or write being
            // logged.
            try
            {
                using (var proc = System.Diagnostics.Process.GetCurrentProcess())
                {
                    return string.Format("{0} (PID: {1})", proc.ProcessName, proc.Id);
                }
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>Normalized key for cache dictionary (full path, lower case).</summary>
        private static string GetNormalizedCacheKey(string configFilePath)
        {
            // Null for an empty path, which makes every cache helper skip caching.
            if (string.IsNullOrEmpty(configFilePath))
                return null;
            try
            {
                // The same normalization as the mutex name, so one file has one cache entry
                // however its path is spelled.
                return Path.GetFullPath(configFilePath).ToLowerInvariant();
            }
            catch
            {
                // If the path cannot be made full, the lowercased raw text becomes the key, so
                // such paths are cached per spelling.
                return configFilePath.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Tries to return the value from in-memory cache. Returns true if key present in cache (hit or miss).
        /// </summary>
        private static bool TryGetFromCache(string configFilePath, string keyToBeRead, out string value)
        {
            // Returns false, meaning go to disk, when the key is invalid, the file has no entry,
            // the file is gone, its time cannot be read or its time changed. Returns true whenever
            // a current entry exists, even when the key is absent, with value then set to
            // NoFileorKey.
            value = null;
            string normalized = GetNormalizedCacheKey(configFilePath);
            if (normalized == null)
            {
                ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                    string.Format("[Config] READ - Cache miss (reason: invalid cache key). Will read from disk. Process: {0}, File: {1}, Key: {2}",
                        GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead));
                return false;
            }
            // The file-time check runs inside the lock, so another thread cannot replace or merge
            // the entry between the comparison and the lookup.
            lock (_cacheLock)
            {
                if (!_configCache.TryGetValue(normalized, out var cached))
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] READ - Cache miss (reason: no cache entry for file). Will read from disk. Process: {0}, File: {1}, Key: {2}",
                            GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead));
                    return false; // not cached
                }

                DateTime currentWriteTime;
                try
                {
                    if (!File.Exists(configFilePath))
                    {
                        ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                            string.Format("[Config] READ - Cache miss (reason: config file does not exist). Will read from disk. Process: {0}, File: {1}, Key: {2}",
                                GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead));
                        return false;
                    }
                    currentWriteTime = File.GetLastWriteTimeUtc(configFilePath);
                }
                catch (System.Exception ex)
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] READ - Cache miss (reason: exception getting file time: {0}). Will read from disk. Process: {1}, File: {2}, Key: {3}",
                            ex.Message, GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead));
                    return false;
                }

                // Any difference, earlier or later, counts as stale. Example: an entry recorded at
                // time T, and a file stamped T plus 5 seconds by another process's save, fails
                // this test, the entry is removed and Read loads the new contents.
                if (cached.LastFileWriteTimeUtc != currentWriteTime)
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] READ - Cache miss (reason: file modified by another process, cache invalidated). Will read from disk. Process: {0}, File: {1}, Key: {2}",
                            GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead));
                    _configCache.Remove(normalized);
                    return false;
                }

                // Values filled by UpdateCacheFromConfig are never null, but a null merged by
                // UpdateCacheOnWrite or UpdateCacheFromDictionary is reported as NoFileorKey here.
                if (cached.Settings != null && cached.Settings.TryGetValue(keyToBeRead, out value))
                {
                    if (value == null)
                        value = ConfigurationKey.NoFileorKey.ToString();
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] READ (from CACHE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: cache hit, file timestamp unchanged",
                            GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead, value));
                    return true;
                }

                // Key not in cache (file may not have had this key when cached)
                value = ConfigurationKey.NoFileorKey.ToString();
                ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                    string.Format("[Config] READ (from CACHE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: cache hit but key not found in cache",
                        GetProcessInfo(), Path.GetFileName(configFilePath), keyToBeRead, value));
                return true;
            }
        }

        /// <summary>Replace cache entry with current config and file timestamp.</summary>
        private static void UpdateCacheFromConfig(string configFilePath, Configuration config)
        {
            // Only configurations with an appSettings collection are cached; otherwise any
            // existing entry stays as it was.
            if (config == null || config.AppSettings?.Settings == null)
                return;
            string normalized = GetNormalizedCacheKey(configFilePath);
            if (normalized == null)
                return;
            DateTime writeTime;
            try
            {
                // The time is read after the caller's load or save, so it describes the file as it
                // now stands; for a missing file UtcNow is stored, and TryGetFromCache still
                // misses because it checks existence first.
                writeTime = File.Exists(configFilePath) ? File.GetLastWriteTimeUtc(configFilePath) : DateTime.UtcNow;
            }
            catch
            {
                // If the time cannot be read, nothing is cached rather than storing an entry with
                // a wrong time.
                return;
            }
            // A fresh dictionary replaces the old entry wholesale, so keys removed from the file
            // disappear from the cache too.
            var settings = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string k in config.AppSettings.Settings.AllKeys)
            {
                if (k != null && config.AppSettings.Settings[k] != null)
                    settings[k] = config.AppSettings.Settings[k].Value ?? ConfigurationKey.NoFileorKey.ToString();
            }
            lock (_cacheLock)
            {
                _configCache[normalized] = new CachedConfigData { Settings = settings, LastFileWriteTimeUtc = writeTime };
            }
        }

        /// <summary>Merge one key into in-memory cache after a successful write-to-file (no extra disk read).</summary>
        private static void UpdateCacheOnWrite(string configFilePath, string key, string value)
        {
            string normalized = GetNormalizedCacheKey(configFilePath);
            if (normalized == null)
                return;
            DateTime writeTime;
            try
            {
                writeTime = File.Exists(configFilePath) ? File.GetLastWriteTimeUtc(configFilePath) : DateTime.UtcNow;
            }
            catch
            {
                return;
            }
            lock (_cacheLock)
            {
                // Merging keeps the rest of the snapshot and moves its time to the file's new
                // time, so this process's own save does not make the entry look stale on the next
                // read.
                if (_configCache.TryGetValue(normalized, out var cached) && cached.Settings != null)
                {
                    cached.Settings[key] = value;
                    cached.LastFileWriteTimeUtc = writeTime;
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] WRITE - Cache updated (reason: cache entry existed, merged key). Process: {0}, File: {1}, Key: {2}, Value: {3}",
                            GetProcessInfo(), Path.GetFileName(configFilePath), key, value));
                }
                else
                {
                    // With no entry there is nothing to merge into; a one-key entry is not created
                    // because TryGetFromCache would then answer every other key as NoFileorKey.
                    // The Remove also drops an entry whose Settings is null.
                    _configCache.Remove(normalized);
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION,
                        string.Format("[Config] WRITE - Cache not updated (reason: no cache entry, next read will populate). Process: {0}, File: {1}, Key: {2}, Value: {3}",
                            GetProcessInfo(), Path.GetFileName(configFilePath), key, value));
                }
            }
        }

        /// <summary>Update cache from dictionary after WriteDictionary (no extra read).</summary>
        private static void UpdateCacheFromDictionary(string configFilePath, System.Collections.Generic.SortedDictionary<string, string> itemList)
        {
            string normalized = GetNormalizedCacheKey(configFilePath);
            if (normalized == null)
                return;
            DateTime writeTime;
            try
            {
                writeTime = File.Exists(configFilePath) ? File.GetLastWriteTimeUtc(configFilePath) : DateTime.UtcNow;
            }
            catch
            {
                return;
            }
            lock (_cacheLock)
            {
                // The entry holds exactly the items in itemList, so keys the file has beyond them
                // read as NoFileorKey from the cache until the file's write time changes; a null
                // itemList gives an empty entry.
                var settings = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
                if (itemList != null)
                    foreach (var kv in itemList)
                        settings[kv.Key] = kv.Value;
                _configCache[normalized] = new CachedConfigData { Settings = settings, LastFileWriteTimeUtc = writeTime };
            }
        }

        /// <summary>Remove cache entry so next read loads from file.</summary>
        private static void InvalidateCache(string configFilePath)
        {
            // Called after a .bak file is copied over the config. Removal is needed because a copy
            // keeps the source's last write time: the .bak was copied right after a save, so the
            // restored file can carry exactly the time the cache recorded and would pass the
            // staleness check.
            string normalized = GetNormalizedCacheKey(configFilePath);
            if (normalized == null)
                return;
            lock (_cacheLock)
            {
                _configCache.Remove(normalized);
            }
        }

        /// <summary>
        /// Reads a configuration key from an external configuration XML file.
        /// Returns ConfigurationKey.NoFileorKey if the file or key is missing.
        /// </summary>
        public static string Read(string configurationFilePath, string keyToBeRead)
        {
            // The cache is checked before any locking, so a current entry answers without waiting
            // on other processes or threads.
            if (TryGetFromCache(configurationFilePath, keyToBeRead, out string cachedValue))
                return cachedValue;

            // Mutex first, then the in-process lock; Write and WriteDictionary take them in the
            // same order, so no thread holds the lock while waiting for the mutex.
            Mutex fileMutex = AcquireConfigMutex(configurationFilePath);
            if (fileMutex == null)
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Read(): Unable to acquire config mutex. Skipping read for file: {0}, key: {1}", Path.GetFileName(configurationFilePath), keyToBeRead));
                // A timed-out mutex makes the read indistinguishable from a missing key.
                return ConfigurationKey.NoFileorKey.ToString();
            }

            try
            {
                // Lock for reading to ensure thread-safety within this process
                _configLock.EnterReadLock();
                try
                {
                    // The read lock keeps this process's writers out while the file is loaded and
                    // the cache refilled.
                    return ReadCore(configurationFilePath, keyToBeRead);
                }
                finally
                {
                    _configLock.ExitReadLock();
                }
            }
            finally
            {
                ReleaseConfigMutex(fileMutex);
            }
        }

        /// <summary>
        /// Core read logic — called by Read() while holding the read lock.
        /// </summary>
        private static string ReadCore(string configurationFilePath, string keyToBeRead)
        {
            bool backupRestored = false;

            try
            {
                if (string.IsNullOrEmpty(configurationFilePath))
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "Config file path is null, exiting Read.");
                    return ConfigurationKey.NoFileorKey.ToString();
                }

                // A path that contains the NoFileorKey text is answered with that same text
                // without touching the disk.
                if (configurationFilePath.Contains(ConfigurationKey.NoFileorKey.ToString()))
                {
                    return ConfigurationKey.NoFileorKey.ToString();
                }

                // Try with retry mechanism to avoid SEHException from rapid concurrent access
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    try
                    {
                        // Each attempt opens the file afresh, so a failure caused by a
                        // half-written file can succeed on a later attempt.
                        var backupConfigFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationFilePath };
                        var readConfig = ConfigurationManager.OpenMappedExeConfiguration(backupConfigFileMap, ConfigurationUserLevel.None);

                        // HasFile is false when the file does not exist, which ends the read at
                        // once with NoFileorKey instead of retrying.
                        if (readConfig.HasFile && readConfig.AppSettings != null && readConfig.AppSettings.Settings != null)
                        {
                            // The cache is refilled before the key is checked, so even a missing
                            // key leaves a full snapshot and the next read of any key in this file
                            // is served from memory.
                            UpdateCacheFromConfig(configurationFilePath, readConfig);
                            if (readConfig.AppSettings.Settings[keyToBeRead] == null)
                            {
                                ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("[Config] READ (from CONFIG FILE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: cache miss - key not found",
                                    GetProcessInfo(), Path.GetFileName(configurationFilePath), keyToBeRead, ConfigurationKey.NoFileorKey.ToString()));
                                return ConfigurationKey.NoFileorKey.ToString();
                            }
                            string valueToBeRead = readConfig.AppSettings.Settings[keyToBeRead].Value;
                            // A null value is reported as NoFileorKey, the same as an absent key.
                            if (valueToBeRead == null)
                                valueToBeRead = ConfigurationKey.NoFileorKey.ToString();
                            ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("[Config] READ (from CONFIG FILE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: cache miss - read from disk and updated cache",
                                GetProcessInfo(), Path.GetFileName(configurationFilePath), keyToBeRead, valueToBeRead));
                            return valueToBeRead;
                        }
                        ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("[Config] READ (from CONFIG FILE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: cache miss - config has no file or settings",
                            GetProcessInfo(), Path.GetFileName(configurationFilePath), keyToBeRead, ConfigurationKey.NoFileorKey.ToString()));
                        return ConfigurationKey.NoFileorKey.ToString();
                    }
                    catch (System.Exception backupReadEx)
                    {
                        ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Attempt {0}: Error reading config: {1}", attempt + 1, backupReadEx.Message));
                        // On the third failure (attempt index 2) the file is overwritten from its
                        // .bak copy once; attempts four and five then read the restored file. Five
                        // failures spend at least 500 ms sleeping in total.
                        if (attempt == 2 && !backupRestored)
                        {
                            ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Restoring backup after {0} failed attempts.", 3));  // Restore backup after 3 failed attempt
                            backupRestored = RestoreConfigFile(configurationFilePath);
                        }
                        // Pauses 100 ms and pumps the Windows message queue, so a call made on the
                        // UI thread keeps the window responsive between attempts.
                        Thread.Sleep(100);
                        Application.DoEvents();
                    }
                }

                ConfigLog.Write(TraceWriter.TraceType.FAILURE, "Unable to read key from configuration file after all retries.");
                return ConfigurationKey.NoFileorKey.ToString();
            }
            catch (System.Exception overallEx)
            {
                // Anything thrown outside the retry loop also becomes NoFileorKey, so ReadCore
                // reports failures as a value rather than an exception.
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("ReadCore unexpected error: {0}", overallEx.Message));
                return ConfigurationKey.NoFileorKey.ToString();
            }
        }

        /// <summary>
        /// Restores the configuration file from its backup (.bak) if it exists.
        /// Returns true if restore was successful, false if backup missing or error.
        /// </summary>
        private static bool RestoreConfigFile(string filePath)
        {
            // The backup sits beside the file with .bak appended to the full name, e.g.
            // "sync.config" restores from "sync.config.bak".
            string backupFilePath = filePath + ".bak";

            // Without a backup nothing changes and false is returned, so ReadCore keeps retrying
            // the damaged file.
            if (!File.Exists(backupFilePath))
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Backup file not found: {0}", backupFilePath));
                return false;
            }

            // Try restoring with a retry mechanism (max 3 attempts)
            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                try
                {
                    // Up to three copies, 10 ms apart; the cache entry is dropped only after a
                    // copy succeeds.
                    File.Copy(backupFilePath, filePath, overwrite: true);
                    InvalidateCache(filePath);
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("Backup file successfully restored: {0}", backupFilePath));
                    return true;
                }
                catch (IOException ioEx)
                {
                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("IO error while restoring backup: {0}", ioEx.Message));
                }
                catch (UnauthorizedAccessException authEx)
                {
                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Access denied while restoring backup: {0}", authEx.Message));
                }
                catch (System.Exception ex)
                {
                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Unexpected error during backup restore: {0}", ex.Message));
                }

                // Wait briefly before retry
                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Writes a key-value pair to a configuration XML file.
        /// Retries on failure and makes .bak backup for immediate keys.
        /// </summary>
        public static void Write(string Configurationfilepath, string KeyTobeModified, string ValueOftheKey)
        {
            // Assigned only after the mutex is held; the local function below reads it, so it must
            // be assigned before WriteKeyValueToConfig is called, which the compiler enforces.
            ExeConfigurationFileMap configFileMap;

            // Local function 1: Check if we should proceed with writing
            bool ShouldProceedWithWrite()
            {
                // An empty path writes nothing and takes no mutex.
                if (string.IsNullOrEmpty(Configurationfilepath))
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "Write(): Configuration file path is null or empty. Exiting.");
                    return false;
                }

                if (Configurationfilepath.Contains(ConfigurationKey.NoFileorKey.ToString()))
                {
                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("Write(): File path contains '{0}', skipping write.", ConfigurationKey.NoFileorKey));
                    return false;
                }

                // The BackUp key acts as a command rather than a setting: it only copies the file
                // to .bak, without the mutex or the write lock, and nothing is stored under that
                // key.
                if (KeyTobeModified.Equals(ConfigurationKey.BackUp.ToString()))
                {
                    CreateBackupFile(Configurationfilepath, KeyTobeModified);
                    return false;
                }

                return true;
            }

            // Local function 2: Perform retry logic for writing config file
            void WriteKeyValueToConfig()
            {
                bool writeSuccess = false;

                // Up to five attempts; the write lock is taken and released inside each attempt,
                // so it is never held during the pauses between attempts, unlike in
                // WriteDictionary.
                for (int retryCount = 0; retryCount < 5 && !writeSuccess; retryCount++)
                {
                    try
                    {
                        _configLock.EnterWriteLock();
                        try
                        {
                            // The file is reopened on each attempt, so a retry works on whatever
                            // the previous attempt or a restore left on disk.
                            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                            // May save the file on its own to add the © marker before the key is
                            // set; a failure there is logged but does not stop this write.
                            EnsureUnicodeConfigMarker(config, true);

                            bool keySet = false;
                            if (config != null && config.AppSettings != null && config.AppSettings.Settings != null)
                            {
                                // Remove then Add sets the key to ValueOftheKey whether or not it
                                // existed before.
                                config.AppSettings.Settings.Remove(KeyTobeModified);
                                config.AppSettings.Settings.Add(KeyTobeModified, ValueOftheKey);
                                keySet = true;
                            }

                            config.Save(ConfigurationSaveMode.Modified);
                            ConfigurationManager.RefreshSection("AppSettings");
                            // Success requires that the save returned and the key was set; a save
                            // that throws skips this, and the attempt is retried.
                            writeSuccess = keySet;

                            // Only create backup after successful config write; then merge into cache (skip re-read).
                            if (writeSuccess)
                            {
                                ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("[Config] WRITE (to CONFIG FILE). Process: {0}, File: {1}, Key: {2}, Value: {3}, Reason: wrote to disk first, then updating cache",
                                    GetProcessInfo(), Path.GetFileName(Configurationfilepath), KeyTobeModified, ValueOftheKey));
                                // The cache is merged after Save so it records the file's new
                                // write time, and the backup is taken last so the .bak holds a
                                // file that saved completely.
                                UpdateCacheOnWrite(Configurationfilepath, KeyTobeModified, ValueOftheKey);
                                CreateBackupFile(Configurationfilepath, KeyTobeModified);
                            }
                        }
                        finally
                        {
                            _configLock.ExitWriteLock();
                        }
                    }
                    catch (ConfigurationErrorsException configEx)
                    {
                        // Only a file without a root element is treated as corruption; other
                        // ConfigurationErrorsException messages leave this handler at once, and
                        // the next attempt starts without a pause.
                        if (configEx.Message.Contains("Root element is missing"))
                        {
                            ConfigLog.Write(TraceWriter.TraceType.CRITICAL, string.Format("Write(): Root element is missing in config. Attempting to recover from backup. Exception: {0}", configEx.Message));
                            string backupFilePath = Configurationfilepath + ".bak";
                            bool backupRestored = false;

                            // Up to five immediate copies from .bak; when no .bak exists, each
                            // copy fails, which leads to the delete below.
                            for (int attempt = 0; attempt < 5; attempt++)
                            {
                                try
                                {
                                    File.Copy(backupFilePath, Configurationfilepath, true);
                                    InvalidateCache(Configurationfilepath);
                                    backupRestored = true;
                                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "Write(): Successfully restored config from backup.");
                                    break;
                                }
                                catch (System.Exception restoreEx)
                                {
                                    ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("Write(): Failed to copy backup. Retry {0}: {1}", attempt + 1, restoreEx.Message));
                                }
                            }

                            // If no backup could be copied, the unreadable file is deleted, up to
                            // three tries 10 ms apart, so the next attempt does not open the same
                            // broken file.
                            if (!backupRestored)
                            {
                                ConfigLog.Write(TraceWriter.TraceType.FAILURE, "Write(): Failed to restore from backup. Deleting possibly corrupt config.");
                                InvalidateCache(Configurationfilepath);
                                for (int i = 0; i < 3 && File.Exists(Configurationfilepath); i++)
                                {
                                    Thread.Sleep(10);
                                    File.Delete(Configurationfilepath);
                                }
                            }
                            Thread.Sleep(10);
                            Application.DoEvents();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any other failure is logged with its stack trace and retried after 10
                        // ms.
                        ConfigLog.Write(TraceWriter.TraceType.CRITICAL, string.Format("Write(): Unexpected exception occurred: {0}\n{1}", ex.Message, ex.StackTrace));
                        Thread.Sleep(10);
                        Application.DoEvents();
                    }
                }

                // After five failed attempts the write is dropped with only a log entry; the
                // caller gets no error.
                if (!writeSuccess)
                {
                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Write(): Max retries reached. Failed to write key '{0}' to '{1}'.", KeyTobeModified, Configurationfilepath));
                }
            }

            // Main logic
            if (!ShouldProceedWithWrite())
                return;

            // Taken only after the checks above, so skipped writes and BackUp requests never wait
            // on the mutex.
            Mutex fileMutex = AcquireConfigMutex(Configurationfilepath);
            if (fileMutex == null)
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("Write(): Unable to acquire config mutex. Skipping write for file: {0}, key: {1}", Path.GetFileName(Configurationfilepath), KeyTobeModified));
                return;
            }

            configFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = Configurationfilepath
            };

            try
            {
                // The mutex stays held across all attempts and is released in finally even if an
                // attempt throws out of the loop.
                WriteKeyValueToConfig();
            }
            finally
            {
                ReleaseConfigMutex(fileMutex);
            }
        }

        /// <summary>
        /// Copies the configuration file to its backup (.bak), retrying up to 100 times.
        /// </summary>
        private static void CreateBackupFile(string configPath, string key)
        {
            // Appending .bak to the full name matches the path that RestoreConfigFile and the Root
            // element recovery copy back from.
            string backupPath = configPath + ".bak";
            int immediateCheck = 1; // Placeholder for key-based logic (currently always immediate)

            // The key only changes this log line; the copy below runs for any key.
            if (ConfigurationKey.BackUp.ToString() == key)
            {
                ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("CreateBackupForKey(): Key '{0}' requires immediate backup.", key));
            }
            if (immediateCheck == 1)
            {
                int retryLimit = 100;
                int currentRetry = 0;

                // Each failed copy is retried after 10 ms; after 100 failures, roughly one second
                // of waiting, the backup is given up with a log entry.
                while (true)
                {
                    try
                    {
                        // overwrite lets each new backup replace the previous one.
                        File.Copy(configPath, backupPath, overwrite: true);
                        ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("CreateBackupForKey(): Backup successfully created at '{0}'.", backupPath));
                    }
                    catch (System.Exception ex)
                    {
                        currentRetry++;
                        ConfigLog.Write(TraceWriter.TraceType.CRITICAL, string.Format("CreateBackupForKey(): Attempt {0} failed while backing up. Exception: {1}", currentRetry, ex.Message));

                        if (currentRetry >= retryLimit)
                        {
                            ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("CreateBackupForKey(): Backup failed after 100 retries for key '{0}'.", key));
                            break;
                        }

                        Thread.Sleep(10);
                        continue; // retry backup
                    }

                    break; // success, exit loop
                }
            }
        }

        /// <summary>
        /// Bulk-writes multiple key-value pairs to a configuration file.
        /// </summary>
        public void WriteDictionary(string Configurationfilepath, System.Collections.Generic.SortedDictionary<string, string> ItemList)
        {
            // Check for invalid path or fallback config trigger
            if (Configurationfilepath.Contains(ConfigurationKey.NoFileorKey.ToString()))
            {
                // Paths containing the NoFileorKey text are refused before any mutex, lock or file
                // access.
                ConfigLog.Write(TraceWriter.TraceType.CRITICAL, "Configuration file path contained NOFILEORKEY, so exiting write dictionary");
                return;
            }

            var configFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = Configurationfilepath
            };

            Configuration config;

            // Mutex before write lock, the same order as Read and Write.
            Mutex fileMutex = AcquireConfigMutex(Configurationfilepath);
            if (fileMutex == null)
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE, string.Format("WriteDictionary(): Unable to acquire config mutex. Skipping write for file: {0}", Path.GetFileName(Configurationfilepath)));
                return;
            }

            // The write lock is held for the whole retry loop, which makes at most 5 attempts.
            _configLock.EnterWriteLock();
            try
            {
                // Retry until the write succeeds or the attempts run out
                for (int writeAttempt = 0; writeAttempt < 5; writeAttempt++)
                {
                    try
                    {
                        // Reopened on each attempt, so a retry after a restore from .bak sees the
                        // restored file.
                        config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                        // Called without logging, so a failed marker save here leaves no log
                        // entry.
                        EnsureUnicodeConfigMarker(config);

                        // ItemList must not be null, because it is enumerated here. An exception
                        // at this point is swallowed by the general catch, and the loop retries
                        // until its attempts run out.
                        foreach (var key in ItemList.Keys)
                        {
                            // Each key is replaced as in Write; keys the file has that are not in
                            // ItemList are kept.
                            config.AppSettings.Settings.Remove(key);
                            config.AppSettings.Settings.Add(key, ItemList[key]);
                        }
                        config.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("AppSettings");
                        // The cache is refilled from the saved configuration, so it holds the
                        // whole file rather than only ItemList, stamped with the file's new write
                        // time.
                        UpdateCacheFromConfig(Configurationfilepath, config);
                        ConfigLog.Write(TraceWriter.TraceType.INFORMATION, string.Format("[Config] WRITE (dictionary, to CONFIG FILE). Process: {0}, File: {1}, KeysCount: {2}, Reason: wrote all keys to disk, cache fully replaced with dictionary",
                            GetProcessInfo(), Path.GetFileName(Configurationfilepath), ItemList?.Count ?? 0));
                        configFileMap = null;
                        config = null;

                        string backupFilePath = Configurationfilepath + ".bak";
                        int loopcount = 0;
                        // The old backup is deleted before the fresh copy is made. Both loops
                        // retry every 10 ms and give up after 100 failures, which are logged.
                        while (File.Exists(backupFilePath))
                        {
                            try
                            {
                                File.Delete(backupFilePath);
                                break;
                            }
                            catch (System.Exception ex)
                            {
                                loopcount++;
                                if (loopcount >= 100)
                                {
                                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, "###  Backup file deletion failed for  : " + (Path.GetFileName(Configurationfilepath)) + " Loop: " + loopcount.ToString() + Environment.NewLine + "Exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    break;
                                }
                                Thread.Sleep(10);
                            }
                        }

                        loopcount = 0;
                        while (true)
                        {
                            try
                            {
                                File.Copy(Configurationfilepath, Configurationfilepath + ".bak", overwrite: true);
                                break;
                            }
                            catch (System.Exception ex)
                            {
                                loopcount++;
                                if (loopcount >= 100)
                                {
                                    ConfigLog.Write(TraceWriter.TraceType.FAILURE, "###Backup file write failed for : " + Path.GetFileName(Configurationfilepath) + " Loop: " + loopcount.ToString() + Environment.NewLine + "Exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    break;
                                }
                                Thread.Sleep(10);
                            }
                        }

                        // Break out of retry loop after successful write
                        break;
                    }
                    catch (ConfigurationErrorsException configEx) when (configEx.Message.Contains("Root element is missing"))
                    {
                        // Attempt recovery from backup if root missing
                        try
                        {
                            // The loop ends when a copy from .bak succeeds, when no .bak exists,
                            // or after 100 failed copies 10 ms apart.
                            ConfigLog.Write(TraceWriter.TraceType.FAILURE, "### Exception Root element is missing during Write dictionary normal in " + Path.GetFileName(Configurationfilepath));

                            string backupFilePath = Configurationfilepath + ".bak";
                            int loopcount = 0;
                            while (File.Exists(backupFilePath))
                            {
                                try
                                {
                                    File.Copy(backupFilePath, Configurationfilepath, overwrite: true);
                                    // The restored file may carry a write time the cache already
                                    // recorded, so the entry is dropped explicitly.
                                    InvalidateCache(Configurationfilepath);
                                    break;
                                }
                                catch (System.Exception ex)
                                {
                                    loopcount++;
                                    if (loopcount >= 100)
                                    {
                                        ConfigLog.Write(TraceWriter.TraceType.FAILURE, "### Backup file Retrieving failed during Copy  : " + (Path.GetFileName(Configurationfilepath)) + " Loop: " + loopcount.ToString() + Environment.NewLine + "Exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        break;
                                    }
                                    Thread.Sleep(10);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            // Whether or not recovery worked, the attempt pauses 10 ms, pumps
                            // messages and moves on to the next of the five attempts.
                            config = null;
                            Thread.Sleep(10);
                            Application.DoEvents();
                            continue;
                        }

                        config = null;
                        Thread.Sleep(10);
                        Application.DoEvents();
                    }
                    catch (System.Exception)
                    {
                        // Any other exception, including other ConfigurationErrorsException
                        // messages, is swallowed and retried after 10 ms.
                        config = null;
                        Thread.Sleep(10);
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                // The write lock is released before the mutex, the reverse of the order in which
                // they were taken.
                if (_configLock.IsWriteLockHeld)
                    _configLock.ExitWriteLock();
                ReleaseConfigMutex(fileMutex);
            }
        }
    }
}
