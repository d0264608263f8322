using System;

namespace BriveDor.ViewModels.EVSOperations
{
	/// <summary>
	/// The snapshot a restore tree lists: the account as it stood on the chosen date.
	/// </summary>
	public class EVSSnapshot
	{
		public DateTime SnapshotDate { get; private set; }

		public EVSSnapshot(DateTime snapshotDate)
		{
			SnapshotDate = snapshotDate;
		}
	}
}
