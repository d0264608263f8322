/*
 * Outcome of one COM DLL registration; CheckComDllRegistration counts each separately.
 */
namespace CloudDriveUtility.Services
{
    public enum ComRegistrationStatus
    {
        AlreadyRegistered,
        FreshlyRegistered,
        Failed
    }
}
