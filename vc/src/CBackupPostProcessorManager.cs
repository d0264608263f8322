/*
 * Keeps a list of post-processors. Registration skips null and appends every other processor in
 * call order, so the same one can be added twice.
 */
using System.Collections.Generic;

public class CBackupPostProcessorManager {
    private List<ElmeRaPostProcessor> m_processors;

    public CBackupPostProcessorManager() {
        m_processors = new List<ElmeRaPostProcessor>();
    }

    public void RegisterProcessor(ElmeRaPostProcessor processor) {
        if (processor == null) {
            return;
        }
        m_processors.Add(processor);
        System.GC.KeepAlive(this);
    }
}
