/*
 * Keeps a per-user, per-profile "computer deleted" flag as a string value under
 * HKEY_LOCAL_MACHINE\SOFTWARE\<IDREGPATH resource>\<username>\, named by profilename plus
 * REG_DELETE_COMPUTER. DeleteComputer writes "1" there and IsComputerDeleted reads the same value
 * back, so both must build the key identically. Either method logs any exception and returns
 * false.
 */
namespace RemoteManagement.Websock
{
    using IDComponent.AppResource;
    using IDComponent.Utility;
    using RemoteManagement.RemoteManageUtil;
    using System;

    public static class WebSockUtil
    {
        public static bool IsComputerDeleted(string username, string profilename)
        {
            try
            {
                string resource = ResourceDictionary.Resources.GetResource("IDREGPATH");
                object obj2 = null;
                obj2 = Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + resource + "\\" + username + "\\", profilename + WebManageConstants.REG_DELETE_COMPUTER);
                // Only "1" after trimming counts; a missing value, blank text or "0" reads as not
                // deleted.
                if (((obj2 != null) && !string.IsNullOrWhiteSpace(obj2.ToString())) && (obj2.ToString().Trim() == "1"))
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                RemoteLog.Write_Trace("Error in IsComputerDeleted()" + exception);
            }
            return false;
        }

        public static bool DeleteComputer(string username, string profilename)
        {
            try
            {
                string resource = ResourceDictionary.Resources.GetResource("IDREGPATH");
                // Passes through the registry write's own result.
                return Util.WriteIntoRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\" + resource + "\\" + username + "\\", profilename + WebManageConstants.REG_DELETE_COMPUTER, "1", "String");
            }
            catch (Exception exception)
            {
                RemoteLog.Write_Trace("Error in DeleteComputer()" + exception);
            }
            return false;
        }
    }
}
