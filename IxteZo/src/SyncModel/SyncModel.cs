/*
 * Holds a sync model implementing ISyncModel with an empty constructor.
 */
namespace IxteZo.SyncModel
{
    internal class SyncModel : ISyncModel
    {
        public SyncModel()
        {
        }
    }
}
