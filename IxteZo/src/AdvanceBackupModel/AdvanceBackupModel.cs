/*
 * An internal class with no members that implements IAdvanceBackupModel.
 */
namespace IxteZo.AdvanceBackupModel
{
    class AdvanceBackupModel: IAdvanceBackupModel
    {
    }
}
