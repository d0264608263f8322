/*
 * Holds per-process state for the signed-in user in static properties, plus a registry that maps
 * each operation type to its running ExecuteThread so callers can look it up or cancel it. The
 * static constructor fills the application data path, executable directory and profile name on
 * first use of the class. Callers set the credentials and flags. A type must be registered through
 * SetDictionary before CancelOperation is called for it, while CancelAllOperations cancels
 * whatever is registered at that moment.
 */
using Client.ClientEVSOperations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IDComponent.Utility;
using IDComponent.AppResource;

namespace BriveDor.ViewModels.Utility
{
    static class CurrentUserData
    {
        /// <summary>
        /// Keyed by operation type, so a later SetDictionary for the same type replaces the earlier
        /// thread. The concurrent dictionary allows registration and cancellation from different
        /// threads.
        /// </summary>
        private static ConcurrentDictionary<OperationType, ExecuteThread> dictOperations = new ConcurrentDictionary<OperationType, ExecuteThread>();
        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string PrivateKey { get; set; }
        public static string AppPath { get; set; }
        public static string ExePath { get; set; }
        public static string ProfileName { get; set; }
        public static int APPID { get; set; }
        public static bool IsRsyncUser { get; set; }
        public static string DeviceId { get; set; }
        public static bool IsDedupUser { get; set; }
        public static string LocalBackupDestinationDrive { get; internal set; }
        private static readonly object _lock = new Object();
        private static string BriveDorElmeRa = string.Empty;

        static CurrentUserData()
        {
            BriveDorElmeRa = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            AppPath = Util.GetAppDataPath();
            ExePath = AppDomain.CurrentDomain.BaseDirectory;
            ProfileName = Util.GetCurrentProfilename();
        }

        public static void SetDictionary(OperationType key, ExecuteThread value)
        {
            if (dictOperations.ContainsKey(key))
            {
                dictOperations[key] = value;
            }
            else
            {
                dictOperations.TryAdd(key, value);
            }
        }
        /// <summary>
        /// Returns null when no thread has been registered for the key.
        /// </summary>
        public static ExecuteThread GetDictionary(OperationType key)
        {
            ExecuteThread val = null;
            if (dictOperations.ContainsKey(key))
            {
                val = dictOperations[key];
            }
            return val;
        }
        /// <summary>
        /// Cancels the token source of the registered thread. GetDictionary yields null for an
        /// unregistered type, so the type must have been set first.
        /// </summary>
        public static void CancelOperation(OperationType op)
        {
              GetDictionary(op).CancelSource.Cancel();
        }
        public static void CancelAllOperations()
        {
            // Enumerating a ConcurrentDictionary does not throw if entries are added meanwhile,
            // but such entries may or may not be visited.
            foreach (var operation in dictOperations)
            {
                  operation.Value.CancelSource.Cancel();
            }
        }
        private static string GetAppDataPath()
        {
            string appPath = "";
            try
            {
                if (Environment.OSVersion.Version.Major > 5)
                    appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + BriveDorElmeRa + "\\";
                else
                    appPath = AppDomain.CurrentDomain.BaseDirectory + "\\";
                return appPath;
            }
            catch
            {
                return "";
            }
        }
    }
}
