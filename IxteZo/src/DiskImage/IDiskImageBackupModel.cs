using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxteZo.DiskImage
{
    /// <summary>Drive and disk lists of image backups and the space they need and find at the destination.</summary>
    public interface IDiskImageBackupModel
    {
        Task<List<DiskImgListViewDetails>> GetDriveImageDetails();

        List<SystemImgListViewDetails> UpdateHDDBackupListView(IEnumerable<DiskData> collection);

        string GetDriveID(string strDriveLetter);

        long GetDestinationFreeSize(bool BackupHDDTab, string userName, string destinationPath, List<string> NewUNCList, List<DiskImgListViewDetails> checkedItem, List<SystemImgListViewDetails> sysCheckedItems);

        long GetRequiredSize(List<DiskImgListViewDetails> checkedItem);

        long GetRequiredSizeHDD(List<SystemImgListViewDetails> checkedItems);
    }
}
