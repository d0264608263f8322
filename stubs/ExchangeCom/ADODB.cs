// Stands in for the ADODB COM library's open options that CDOEXM's DataSource.Open takes.
namespace ADODB
{
    public enum ConnectModeEnum { adModeRead = 1, adModeWrite = 2, adModeReadWrite = 3 }

    public enum RecordCreateOptionsEnum { adCreateNonCollection = 0, adFailIfNotExists = -1, adOpenIfExists = 0x2000000 }

    public enum RecordOpenOptionsEnum { adOpenRecordUnspecified = -1, adOpenSource = 0x800000 }
}
