/*
 * Runs InitializeSerialNumber and then ProcessSyncForUploadedFiles under one lock, from a
 * thread-pool thread after an optional delay. OnBatchUploaded queues this work with a 1000 ms
 * delay, and PrimeLocalSerialNumber runs only the initialization synchronously under the same
 * lock.
 */
using System;
using System.Threading;

public partial class CBackupRefValvoTroHandler : ElmeRaPostProcessor {
    private string m_localSerialNumber;
    private bool m_isSerialInitialized;
    /// <summary>
    /// Shared by PrimeLocalSerialNumber and every queued worker, so their locked steps on this
    /// handler never overlap.
    /// </summary>
    private object m_syncLock;

    public CBackupRefValvoTroHandler() {
        m_localSerialNumber = "0";
        m_isSerialInitialized = false;
        m_syncLock = new object();
    }

    public void PrimeLocalSerialNumber() {
        Monitor.Enter(m_syncLock);
        try {
            InitializeSerialNumber();
        } finally {
            Monitor.Exit(m_syncLock);
        }
        System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns once the item is queued. Calls made close together each queue their own worker, and
    /// the workers run their locked steps one at a time.
    /// </summary>
    public void SyncRefIdsForUploadedFiles(int delayMs) {
        CBackupRefValvoTroWorkItem workItem = null;

        workItem = new CBackupRefValvoTroWorkItem();
        workItem.Handler = this;
        workItem.DelayMs = delayMs;

        ThreadPool.QueueUserWorkItem(new WaitCallback(BackupRefValvoTroWorker), workItem);
        GC.KeepAlive(this);
    }

    public virtual void OnBatchUploaded() {
        SyncRefIdsForUploadedFiles(1000);
    }

    private void BackupRefValvoTroWorker(object state) {
        CBackupRefValvoTroWorkItem workItem = null;

        workItem = (CBackupRefValvoTroWorkItem)state;
        if (workItem == null || workItem.Handler == null) {
            return;
        }

        // A zero or negative delay skips the sleep. Sleeping before taking the lock keeps the wait
        // from blocking other callers.
        if (workItem.DelayMs > 0) {
            Thread.Sleep(workItem.DelayMs);
        }

        Monitor.Enter(m_syncLock);
        try {
            InitializeSerialNumber();
            ProcessSyncForUploadedFiles();
        } finally {
            Monitor.Exit(m_syncLock);
        }
        System.GC.KeepAlive(this);
    }
}

/// <summary>
/// Carries the handler and delay into the pool callback as its single state object.
/// </summary>
internal class CBackupRefValvoTroWorkItem {
    public CBackupRefValvoTroHandler Handler;
    public int DelayMs;
}
