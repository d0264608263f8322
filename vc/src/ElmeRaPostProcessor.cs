/// <summary>
/// Callback that a handler implements to react after a batch upload.
/// </summary>
public interface ElmeRaPostProcessor {
    void OnBatchUploaded();
}
