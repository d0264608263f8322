/*
 * Static helpers that work on native objects through raw pointers and fixed byte offsets, with a
 * few managed routines for files, settings and processes. One group sizes and frees memory for
 * 264-byte and 32-byte elements. It checks the count against a limit and sends large blocks down a
 * different path from small ones. Another group builds, walks and clears a linked tree of 32-byte
 * nodes that hangs from a self-linked head node. The rest read fields, split a seconds count into
 * days, hours, minutes and seconds, copy bounded wide strings, map a process tree through WMI, and
 * take one item from a queue under its critical section. Many members only return their first
 * argument or do nothing; they stand in for constructors, destructors and placement new/delete.
 */
using System;
using System.Collections.Generic;

internal partial class Module1
{
    /// <summary>
    /// Gets the storage for *_Count elements of 264 bytes each. It reads the count through the
    /// pointer and then follows the same steps as oux below.
    /// </summary>
    internal static unsafe Content* our(std.apf* _Al, uint* _Count)
    {
        uint num;
        void* result2;
        uint count = (uint)(int)(*_Count);

        // The limit keeps count * 264 within uint: 16268815 * 264 = 4294967160, which is still no
        // more than uint.MaxValue. One more element would wrap the product.
        if (count > 16268815)
        {
            hrl();
        }
        num = count * 264;

        // A zero-byte request gives null and allocates nothing. Requests of 4096 bytes or more go
        // to hrm, and smaller ones go to @new. For example, 15 elements make 3960 bytes and take
        // the @new path, while 16 elements make 4224 bytes and take the hrm path.
        if (num == 0)
        {
            result2 = null;
        }
        else if (num >= 4096)
        {
            result2 = hrm(num);
        }
        else
        {
            result2 = @new((uint)num);
        }

        return (Content*)(nint)result2;
    }
    /// <summary>
    /// Reports the same element limit that the allocators check.
    /// </summary>
    internal static unsafe uint ous(std.apf* A_0)
    {
        return 16268815u;
    }
    /// <summary>
    /// Counts 264-byte elements between the begin pointer at offset 0 and the end pointer at offset
    /// 8. For example, an end 528 bytes past the begin gives 2.
    /// </summary>
    internal static unsafe uint ouu(std.apd* a)
    {
        return (uint)((*(int*)((nint)a + 8) - *(int*)a) / 264);
    }
    internal static unsafe std.ast* ouv(std.ast* a, std._Exact_args_t __unnamed000, std.asx* _This_arg, bool* b)
    {
        *(sbyte*)a = (sbyte)(int)(*(byte*)b);

        return a;
    }
    internal static unsafe std.ate* ouw(std.ate* a, CSyncWebSocket** _Arg)
    {
        *(int*)a = *(int*)_Arg;
        return a;
    }
    /// <summary>
    /// Works like our, but takes the count by value.
    /// </summary>
    internal static unsafe Content* oux(std.apf* a, uint _Count)
    {
        if (_Count > 16268815)
        {
            hrl();
        }
        uint num = _Count * 264;
        void* result;

        if (num == 0)
        {
            result = null;
        }
        else if (num >= 4096)
        {
            result = hrm(num);
        }
        else
        {
            result = @new(num);
        }

        return (Content*)(nint)result;
    }
    internal static unsafe std.asu* ouy(std.asu* a, std._Exact_args_t __unnamed000, bool* _This_arg)
    {
        *(sbyte*)a = (sbyte)(int)(*(byte*)_This_arg);
        return a;
    }
    internal static unsafe std.atf* ouz(std.atf* a, std.asx* _Arg)
    {
        return a;
    }
    /// <summary>
    /// Only computes the byte size, with the same limit check as the allocators. For example, 3
    /// elements give 792 bytes.
    /// </summary>
    internal static uint ova(uint _Count)
    {
        if (_Count > 16268815)
        {hrl();}
        return _Count * 264;
    }
    internal static unsafe std.atg* ovb(std.atg* a, bool* _Arg)
    {
        *(sbyte*)a = (sbyte)(int)(*(byte*)_Arg);
        return a;
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe ATL.it* ovk(COLWASSLClient* a)
    {
        return null;
    }
    /// <summary>
    /// Stores the queue pointer at offset 88 only when it is non-null, so a null argument leaves
    /// any earlier pointer in place.
    /// </summary>
    internal static unsafe void ovl(COLWASSLClient* a, COLWADataQueue** pQueue)
    {
        uint num = (uint)(int)(*pQueue);
        if (num != 0)
        {
            *(int*)((nint)a + 88) = (int)num;
        }
    }
    /// <summary>
    /// Passes the user name to qmk for the field at offset 4 and the UID for the field at offset 8.
    /// </summary>
    internal static unsafe void ovm(COLWASSLClient* a, ATL.it* strUserName, ATL.it* strUID)
    {
        qmk((ATL.it*)((nint)a + 4), strUserName);
        qmk((ATL.it*)((nint)a + 8), strUID);
    }
    internal static unsafe void delete(void* A_0, void* A_1, bh.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, bh.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// Succeeds with 0 only when cchDest is between 1 and cchMax inclusive. Otherwise it returns
    /// the negative error code and never touches pszDest.
    /// </summary>
    internal static unsafe int ovo(char* pszDest, uint cchDest, uint cchMax)
    {
        int result = 0;
        if (cchDest == 0 || cchDest > cchMax)
        {
            result = -2147024809;
        }

        return result;
    }
    /// <summary>
    /// Copies UTF-16 units from pszSrc to pszDest. It stops at the source terminator, after
    /// cchToCopy units, or when the destination runs out of room, and then always writes a
    /// terminator. A full destination truncates the copy and returns a negative code; otherwise it
    /// returns 0. For example, with cchDest 3, source "abcd" and cchToCopy 10, it copies a, b and c
    /// and fills the room. It then steps back, overwrites c with the terminator to leave "ab",
    /// reports length 2, and returns the error.
    /// </summary>
    internal static unsafe int ovp(char* pszDest, uint cchDest, uint* pcchNewDestLength, char* pszSrc, uint cchToCopy)
    {
        uint num;
        ushort num2;
        int num3 = 0;
        num = 0;
        // The loop only runs when the destination has room; the source is read one 16-bit unit at
        // a time.
        if (cchDest != 0)
        {
            while (cchToCopy != 0)
            {
                num2 = *(ushort*)pszSrc;
                if (num2 == 0)
                {
                    break;
                }

                ushort num4 = num2;
                pszSrc = (char*)((nint)pszSrc + 2);
                *(ushort*)pszDest = num4;
                pszDest = (char*)((nint)pszDest + 2);
                cchDest = cchDest - 1;
                cchToCopy = cchToCopy - 1;
                num = num + 1;
                if (cchDest == 0)
                {
                    break;
                }
            }
        }
        // Reaching zero room means the last written unit must give way to the terminator. The
        // pointer and the count are each pulled back by one.
        if (cchDest == 0)
        {
            pszDest = (char*)((nint)pszDest - 2);
            num = num - 1;
            num3 = -2147024774;
        }

        *(short*)pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = num;
        }

        return num3;
    }
    internal static unsafe COLWAUtils* ovu(COLWAUtils* a)
    {
        return a;
    }
    internal static unsafe void ovv(COLWAUtils* a)
    {
    }
    /// <summary>
    /// Builds the backup bandwidth file path from the sync config path, removes its first ':' and
    /// turns every backslash into '/'. For example, "C:\x\y" becomes "C/x/y".
    /// </summary>
    internal static unsafe string owi(COLWAUtils* a)
    {
        string text = Sync.PathEngine.GetBackupBandWidthFilePath(CUserInfo.SyncConfigPath);
        int num = text.IndexOf(':');
        text = text.Remove(num, 1);
        return text.Replace('\\', '/');
    }
    /// <summary>
    /// Sends a bandwidth value for the backup bandwidth file path to jdm. When paused, the value is
    /// the literal "-1". Otherwise it is the stored user setting for configuration key 11 from the
    /// app data file.
    /// </summary>
    internal static unsafe void owj([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isPaused)
    {
        string text;
        string configurationValue = Sync.PathEngine.GetBackupBandWidthFilePath(CUserInfo.SyncConfigPath);
        if (isPaused)
        {
            text = "-1";
        }
        else
        {
            text = Sync.UserSettingsReaderWriter.GetConfigurationValue(CUserInfo.SyncAppDataFilePath, (Sync.ConfigurationKey)11);
        }

        jdm((std.abw*)(nint)jcs(), configurationValue, text);
    }
    internal static unsafe void owk(COLWAUtils* a, string fileName)
    {
        int num;
        string[] array = fileName.Split('\\');
        num = 0;

        if (num < array.Length - 1)
        {
            while (true)
            {
                string.IsNullOrEmpty(array[num]);
                num = num + 1;
                if (num >= array.Length - 1)
                {
                    break;
                }
            }
        }
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool owp(COLWAUtils* a, sbyte** strProxyServer, sbyte** strProxyPort, sbyte** strProxyUsername, sbyte** strProxyPwd)
    {
        return false;
    }
    /// <summary>
    /// Finds the parent process id of p by asking WMI for the win32_process object whose handle
    /// equals p.Id and reading its ParentProcessId.
    /// </summary>
    internal static unsafe int owr(COLWAUtils* a, System.Diagnostics.Process p)
    {
        int result = 0;

        // Any failure returns 0 instead of throwing, so the caller cannot tell a lookup error from
        // a parent id of 0. Failures include a process that has exited or a WMI error.
        try
        {
                object value = p.Id;
                // The process id is put into the object path as a quoted handle value.
                System.Management.ManagementObject managementObject = new System.Management.ManagementObject("win32_process.handle='" + value + "'");
                managementObject.Get();
                result = Convert.ToInt32(managementObject["ParentProcessId"]);
        }
        catch (Exception)
        {
            result = 0;
        }

        return result;
    }
    /// <summary>
    /// Collects parent and all its descendants found in plist into output, depth first. Each child
    /// subtree is added before the process itself, so descendants always come ahead of their
    /// ancestors. For example, with A as parent of B and B as parent of C, output gets C, B, A.
    /// indent grows by one for each level of nesting.
    /// </summary>
    internal static unsafe void ows(COLWAUtils* a, System.Diagnostics.Process[] plist, System.Diagnostics.Process parent, List<System.Diagnostics.Process> output, int indent)
    {
        int num = 0;

        if (num < plist.Length) 
        {
            while (true) 
            {
                System.Diagnostics.Process process = plist[num];
                // Every level scans the whole list again and runs one WMI query per process, so
                // the work grows with the list size times the tree depth.
                if (owr(a, process) == parent.Id) 
                {
                    ows(a, plist, process, output, indent + 1);
                }

                num = num + 1;
                if (num >= plist.Length) 
                {
                    break;
                }
            }
        }
        // Adding after the loop is what puts children first in the output.
        output.Add(parent);
    }
    internal static unsafe uint owt(void* lpParam)
    {
        return 1u;
    }
    internal static unsafe void delete(void* A_0, void* A_1, bl.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, bl.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// Closes the handle only when it is non-null, then calls oxm on the log object whether or not
    /// a handle was given.
    /// </summary>
    internal static unsafe void oxl(COperationLog* a, void* hHandle)
    {
        if (hHandle != null)
        {
            CloseHandle(hHandle);
        }

        oxm(a);
    }
    /// <summary>
    /// The time span holds a signed count of seconds in its first 8 bytes. This returns that count
    /// unchanged.
    /// </summary>
    internal static unsafe long oxs(ATL.CTimeSpan* a)
    {
        return *(long*)a;
    }
    /// <summary>
    /// Seconds part, from 0 to 59: total minus whole minutes times 60. For example, 90061 seconds
    /// gives 90061 - 1501*60 = 1. C# division truncates toward zero, so a negative span gives a
    /// zero or negative part.
    /// </summary>
    internal static unsafe int oxt(ATL.CTimeSpan* a)
    {
        long num = *(long*)a;
        return (int)(num - (num / 60) * 60);
    }
    /// <summary>
    /// Total whole minutes. For example, 90061 seconds gives 1501.
    /// </summary>
    internal static unsafe long oxu(ATL.CTimeSpan* a)
    {
        return (*(long*)a) / 60;
    }
    /// <summary>
    /// Minutes part, from 0 to 59: whole minutes minus whole hours times 60. For example, 90061
    /// seconds gives 1501 - 25*60 = 1.
    /// </summary>
    internal static unsafe int oxv(ATL.CTimeSpan* a)
    {
        long num = *(long*)a;
        return (int)((num / 60) - ((num / 3600) * 60));
    }
    /// <summary>
    /// Total whole hours. For example, 90061 seconds gives 25.
    /// </summary>
    internal static unsafe long oxw(ATL.CTimeSpan* a)
    {
        return (*(long*)a) / 3600;
    }
    /// <summary>
    /// Hours part, from 0 to 23: whole hours minus whole days times 24. For example, 90061 seconds
    /// gives 25 - 1*24 = 1.
    /// </summary>
    internal static unsafe int oxx(ATL.CTimeSpan* a)
    {
        long num = *(long*)a;
        return (int)((num / 3600) - ((num / 86400) * 24));
    }
    /// <summary>
    /// Total whole days. For example, 90061 seconds gives 1.
    /// </summary>
    internal static unsafe long oxy(ATL.CTimeSpan* a)
    {
        return (*(long*)a) / 86400;
    }
    internal static unsafe ATL.CTimeSpan* oxz(ATL.CTimeSpan* a, long time)
    {
        *(long*)a = time;
        return a;
    }
    internal static unsafe void delete(void* A_0, void* A_1, ca.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, ca.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void delete(void* A_0, void* A_1, ak.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, ak.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe CQuotaThread* ozl(CQuotaThread* a)
    {
        return a;
    }
    internal static unsafe void ozm(CQuotaThread* a)
    {
    }
    /// <summary>
    /// Clears two one-byte flags at offsets 0 and 1. ozv waits on the flag at offset 1.
    /// </summary>
    internal static unsafe CRBinThreadSynchronization* ozq(CRBinThreadSynchronization* a)
    {
        *(sbyte*)a = 0;
        *(sbyte*)((nint)a + 1) = 0;
        return a;
    }
    internal static unsafe void ozr(CRBinThreadSynchronization* a)
    {
    }
    /// <summary>
    /// Blocks the calling thread until the byte at offset 1 becomes non-zero, checking once a
    /// second. Some other code must set that flag, or the call never returns. The result is always
    /// true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ozv(CRBinThreadSynchronization* a)
    {
        if (*(sbyte*)((nint)a + 1) == 0)
        {
            do
            {
                Sleep(1000u);
            }
            while (*(sbyte*)((nint)a + 1) == 0);
        }

        return true;
    }
    internal static unsafe void delete(void* A_0, void* A_1, fi.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, fi.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void delete(void* A_0, void* A_1, eh.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, eh.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe CRecycleBinManager* pag(CRecycleBinManager* a)
    {
        return a;
    }
    internal static unsafe void pah(CRecycleBinManager* a)
    {

    }
    internal static unsafe void delete(void* A_0, void* A_1, ao.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, ao.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// Runs between hpk and hpl on the object that hpj returns. While the string array's count at
    /// offset 8 is positive, it repeats three calls: par on the list, qmn with 0 and -1, and paz.
    /// The loop ends only when one of those calls brings the count to zero or below. The method
    /// always returns 0.
    /// </summary>
    internal static unsafe int pay(CRenameThread* a, CStringArray* strRename_lst)
    {
        CAllSyncStatus* v3 = hpj();
        hpk(v3);

        if (*(int*)((nint)strRename_lst + 8) > 0)
        {
            while (true)
            {
                par(a, strRename_lst);
                qmn(strRename_lst, 0, -1);
                paz(a, strRename_lst);

                if (*(int*)((nint)strRename_lst + 8) <= 0)
                    break;
            }
        }

        hpl(v3);

        return 0;
    }
    /// <summary>
    /// Builds an 8-byte record with the kind value 4 at offset 0 and a wide-string buffer pointer
    /// at offset 4. It copies the query text into that buffer and hands the record to kbq with the
    /// queue that llt returns. It always returns 0.
    /// </summary>
    internal static unsafe int pbf(CRenameThread* a, ATL.it* strQuery)
    {
        _IdrRecordEx* v6 = (_IdrRecordEx*)@new(8u);

        *(int*)v6 = 4;
        uint num;
        // The buffer holds qmv's value plus 3 characters, at 2 bytes each. Doubling is skipped
        // above 2147483647 because the shift would wrap, and uint.MaxValue is requested instead.
        // For example, a value of 5 gives 8 characters, which is 16 bytes.
        uint v3 = (uint)(qmv((ATL.jz*)strQuery) + 3);

        if (v3 <= 2147483647u)
        {
            num = v3 << 1;
        }
        else
        {
            num = uint.MaxValue;
        }

        *(int*)((nint)v6 + 4) = (int)qqj(num);
        // Copies qmv's value plus one character, so the terminator comes along. For example, a
        // value of 5 copies 6 characters into the 16-byte buffer.
        int v3_1 = qmv((ATL.jz*)strQuery) + 1;
        wcsncpy((char*)*(int*)((nint)v6 + 4), qmu((ATL.jz*)strQuery), (uint)v3_1);
        kbq((CBaseQueue*)llt(), v6);

        return 0;
    }
    /// <summary>
    /// Starts with empty begin, end and capacity fields. It then passes the element count of
    /// _Right, which is (end - begin) / 4 for 4-byte elements, and _Right's begin and end to pbi.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.pd* hyi(std.pd* a, std.pd* _Right)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        std.pd* num = (std.pd*)((nint)_Right + 4);
        pbi(a, (uint)((*(int*)num - *(int*)_Right) >> 2), (ATL.it**)_Right, (ATL.it**)num);
        return a;
    }
    internal static unsafe std.pj* pbh(std.pj* a, std._One_then_variadic_args_t __unnamed000, std.pi* _Val1)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }
    internal static unsafe std.pi* pbj(std.pi* a, std.pi* _Al)
    {
        return a;
    }
    internal static unsafe void delete(void* A_0, void* A_1, af.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, af.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void pbo(std.atw* a)
    {
        pdl((std.auc*)(nint)a, (std.aud*)(nint)a);
    }
    /// <summary>
    /// True while at least one process named "idevsutil" is running, found through
    /// Process.GetProcessesByName.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pbx(CRestoreController* a)
    {
        return System.Diagnostics.Process.GetProcessesByName("idevsutil").Length > 0;
    }
    /// <summary>
    /// The three flag readers below test single bytes at offsets 30, 29 and 28 of the controller.
    /// Any non-zero byte counts as true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pcd(CRestoreController* a)
    {
        return *(sbyte*)((nint)a + 30) != 0;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pcg(CRestoreController* a)
    {
        return *(sbyte*)((nint)a + 29) != 0;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pci(CRestoreController* a)
    {
        return *(sbyte*)((nint)a + 28) != 0;
    }
    internal static unsafe int pcl(CRestoreController* a)
    {
        return *(int*)((nint)a + 92);
    }
    internal static unsafe std.aty* pcy(std.atx* a)
    {
        std.atx* num = (std.atx*)(nint)(*(int*)a);
        return (std.aty*)((nint)num + 16);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pcz(std.atz* a, std.atz* _Right)
    {
        return *(int*)a != *(int*)_Right;
    }
    /// <summary>
    /// Writes into b the node pointer that pdk finds for the key in container a, and returns b.
    /// </summary>
    internal static unsafe std.atx* pda(std.aua* a, std.atx* b, int* _Keyval)
    {
        *(int*)b = (int)pdk(a, _Keyval);
        return b;
    }
    internal static unsafe std.atx* pdc(std.aua* a, std.atx* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }
    internal static unsafe void pdd(std.aua* a)
    {
        pdl((std.auc*)(nint)a, (std.aud*)(nint)a);
    }
    internal static unsafe std.atx* pdg(std.atx* a, std.aub* A_0, std.auc* A_1)
    {
        *(int*)a = (int)A_0;
        return a;
    }
    internal static unsafe std.atz* pdh(std.atz* a, std.aub* A_0, std.auc* A_1)
    {
        *(int*)a = (int)A_0;
        return a;
    }
    internal static unsafe std.chrono.akh* pdj(std.chrono.akh* a, std.chrono.akh* _Left, std.chrono.akh* _Right)
    {
        *(long*)a = *(long*)_Left - *(long*)_Right;
        return a;
    }
    internal static unsafe std.aty* pdn(std.aty* _Val)
    {
        return _Val;
    }
    internal static unsafe std.atv* pdo(std.atv* a, std.aub* _Pnode, std.auc* _Plist)
    {
        *(int*)a = (int)_Pnode;
        return a;
    }
    internal static unsafe std.aty* pdp(std.atx* a)
    {
        std.atx* num = (std.atx*)(nint)(*(int*)a);
        return (std.aty*)((nint)num + 16);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pdq(std.atz* a, std.atz* _Right)
    {
        return (*(uint*)a) == (*(uint*)_Right);
    }
    internal static unsafe std.auc* pdr(std.aua* a)
    {
        return (std.auc*)(nint)a;
    }
    internal static unsafe std.aud* pds(std.aua* a)
    {
        return (std.aud*)(nint)a;
    }
    internal static unsafe std.aua* pdu(std.aua* a, std.wl* _Parg)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;

        std.aud* v3 = (std.aud*)(nint)a;
        int v5 = (int)pfh(v3);

        *(int*)a = v5;

        return a;
    }
    internal static unsafe int* pdv(std.aty* _Val)
    {
        return (int*)_Val;
    }
    internal static unsafe std.att* pdw(std.att* a, std.aub** _Val1, std.aub** _Val2)
    {
        *(int*)a = *(int*)_Val1;
        *(int*)((nint)a + 4) = *(int*)_Val2;
        return a;
    }
    /// <summary>
    /// True when the bound node is not a head node, meaning its byte at offset 13 is zero, and the
    /// key is at least the int stored at offset 16 of that node.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pdy(std.aua* a, std.aub* _Bound, int* _Keyval)
    {
        return (*(sbyte*)((nint)_Bound + 13) == 0) && (*_Keyval) >= *(int*)((nint)_Bound + 16);
    }
    /// <summary>
    /// Frees a subtree, recursing on the link at offset 8 and looping along the link at offset 0.
    /// Each node is read before it is freed, and the walk ends at any node whose byte at offset 13
    /// is set.
    /// </summary>
    internal static unsafe void pdz(std.auc* a, std.aud* _Al, std.aub* _Rootnode)
    {
        if (*(sbyte*)((nint)_Rootnode + 13) == 0)
        {
            while (true)
            {
                pdz(a, _Al, *(std.aub**)((nint)_Rootnode + 8));
                std.aub* v2 = _Rootnode;
                // The next link has to be read before pea frees the current node; after that its
                // memory is gone.
                _Rootnode = *(std.aub**)_Rootnode;
                pea(_Al, v2);

                if (*(sbyte*)((nint)_Rootnode + 13) != 0)
                    break;
            }
        }
    }
    /// <summary>
    /// Nodes are always freed as 32-byte blocks, which matches the size pfh and pfy allocate.
    /// </summary>
    internal static unsafe void pea(std.aud* _Al, std.aub* _Ptr)
    {
        delete((void*)_Ptr, 32u);
    }
    internal static unsafe std.aue* peb(std.aue* a, std.aub** _Val1, bool* _Val2)
    {
        *(int*)a = *(int*)_Val1;
        *(sbyte*)((nint)a + 4) = (sbyte)(int)(*(byte*)_Val2);
        return a;
    }
    internal static unsafe std.aue* ped(std.aue* a, std.aub** _Val1, bool* _Val2)
    {
        *(int*)a = *(int*)_Val1;
        *(sbyte*)((nint)a + 4) = (sbyte)(int)(*(byte*)_Val2);
        return a;
    }
    internal static unsafe std.aty* pee(std.aty* _Val)
    {
        return _Val;
    }
    internal static unsafe std.auc* pef(std.auc* _Val)
    {
        return _Val;
    }
    internal static unsafe std.atv* peh(std.atv* _It)
    {
        return _It;
    }
    internal static unsafe std.auj* pei(std.auj* a, std._One_then_variadic_args_t __unnamed000, std.wl* _Val1, std._Zero_then_variadic_args_t* b)
    {
        std._Zero_then_variadic_args_t v6 = *b;
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }
    /// <summary>
    /// Releases ownership: it returns the node pointer held at offset 4 and zeroes the field, so a
    /// later pfi will not free that node.
    /// </summary>
    internal static unsafe std.aub* pej(std.auk* a)
    {
        int num = *(int*)((nint)a + 4);
        *(int*)((nint)a + 4) = 0;
        return (std.aub*)(nint)num;
    }
    internal static unsafe void pek(std.aui* a)
    {
        pfi((std.auk*)(nint)a);
    }
    internal static unsafe std.aud* pel(std.aul* a)
    {
        return (std.aud*)(nint)a;
    }
    internal static unsafe std.aty* pem(std.atz* a)
    {
        return (std.aty*)(nint)(*(int*)a + 16);
    }
    internal static unsafe std.auc* ras(std.aua* a)
    {
        return (std.auc*)(nint)a;
    }
    internal static unsafe std.wl* peo(std.aua* a)
    {
        return (std.wl*)(nint)a;
    }
    internal static unsafe void pep(std.aua* a)
    {
        std.aud* v2 = (std.aud*)(nint)a;
        *(int*)a = (int)pfh(v2);
    }
    /// <summary>
    /// Calls jgz when the size field at offset 4 has reached 134217727, the most nodes that pfs and
    /// pge report. It does nothing below that.
    /// </summary>
    internal static unsafe void peq(std.aua* a)
    {
        if (134217727u == *(int*)((nint)a + 4))
        {
            jgz();
        }
    }
    internal static unsafe void pes(std.aum* a)
    {
        pfi((std.auk*)(nint)a);
    }
    internal static unsafe std.aul* pet(std.aul* a, std._Zero_then_variadic_args_t A_0)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }
    internal static unsafe std.aub** peu(std.aub** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Exchanges the pointer in *_Val for *_New_val and returns the old value. pfd below does the
    /// same with a void** source.
    /// </summary>
    internal static unsafe std.aub* pev(std.aub** _Val, std.aub** _New_val)
    {
        int num = *(int*)_Val;
        *(int*)_Val = *(int*)_New_val;
        return (std.aub*)(nint)num;
    }
    internal static unsafe void pew(std.aud* _Al, std.aub* _Ptr)
    {
        pea(_Al, _Ptr);
    }
    internal static unsafe void pex(std.aub** _Obj)
    {
    }
    internal static unsafe std.aub** pey(std.aub** _Arg)
    {
        return _Arg;
    }
    internal static unsafe void pfa(std.aub** _Obj, std.aub** a)
    {
        *(int*)_Obj = *(int*)a;
    }
    internal static unsafe std.aub** pfb(std.aub** _Arg)
    {
        return _Arg;
    }
    internal static unsafe void pfc(std.atv* _First, std.atv* _Last)
    {
    }
    internal static unsafe std.aub* pfd(std.aub** _Val, void** _New_val)
    {
        int num = *(int*)_Val;
        *(int*)_Val = *(int*)_New_val;
        return (std.aub*)(nint)num;
    }
    internal static unsafe void pfe(std.aud* __unnamed000, std.aty* _Ptr)
    {
    }
    internal static unsafe std.auc* pff(std.auc* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Makes a 32-byte head node. Its links at offsets 0, 4 and 8 point to the node itself, and
    /// both flag bytes at 12 and 13 are 1. A container that holds only this node is empty, and the
    /// set byte at 13 is what makes the tree walks stop here.
    /// </summary>
    internal static unsafe std.aub* pfh(std.aud* _Al)
    {
        void* ptr = @new(32u);

        *(int*)ptr = (int)ptr;
        *(int*)((nint)ptr + 4) = (int)ptr;
        *(int*)((nint)ptr + 8) = (int)ptr;
        *(sbyte*)((nint)ptr + 12) = 1;
        *(sbyte*)((nint)ptr + 13) = 1;
        return (std.aub*)(nint)ptr;
    }
    /// <summary>
    /// Frees the node held at offset 4 only when that pointer is non-zero. A holder emptied by pej
    /// therefore frees nothing.
    /// </summary>
    internal static unsafe void pfi(std.auk* a)
    {
        uint num = (uint)(*(int*)((nint)a + 4));
        if (num != 0)
        {
            delete((void*)num, 32u);
        }
    }
    internal static unsafe std.wl* pfk(std.auj* a)
    {
        return (std.wl*)(nint)a;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pfl(std.atv* a, std.atv* _Right)
    {
        return *(int*)a != *(int*)_Right;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pfm(std.atv* a, std.atv* _Right)
    {
        return (*(uint*)a) == (*(uint*)_Right);
    }
    /// <summary>
    /// Frees memory for _Count 32-byte nodes. Blocks of 4096 bytes or more get 35 extra bytes added
    /// to the size, and the block start is read from the 4 bytes just before _Ptr. For example, 128
    /// nodes make 4096 bytes, so delete receives 4131.
    /// </summary>
    internal static unsafe void pfq(std.aud* _Al, std.aub* _Ptr, uint _Count)
    {
        uint v4 = _Count << 5;
        uint num2;

        void* value = (void*)_Ptr;

        if (v4 >= 4096)
        {
            v4 = v4 + 35;
            num2 = (uint)(*(int*)((nint)_Ptr - 4));
            // The stored start is accepted only when _Ptr lies 4 to 35 bytes past it; the unsigned
            // compare turns any other gap, including a negative one, into a large value. If the
            // check fails, _invoke_watson is called.
            if ((nuint)((nint)_Ptr - (int)num2 - 4) <= 31)
            {
                value = (void*)num2;
            }
            else
            {
                _invoke_watson(null, null, null, 0u, 0u);
            }
        }

        delete(value, v4);
    }
    /// <summary>
    /// Empties the container. It starts from the head node's link at offset 4, erases every node
    /// reachable from there with the same walk as pdz, then points the head's three links back at
    /// itself and sets the size at offset 4 to 0. The head node itself is kept.
    /// </summary>
    internal static unsafe void pfr(std.aua* a)
    {
        std.aub* v3 = *(std.aub**)a;
        std.aub* num = *(std.aub**)((nint)v3 + 4);
        if (*(sbyte*)((nint)num + 13) == 0)
        {
            while (true)
            {
                pdz((std.auc*)(nint)a, (std.aud*)(nint)a, *(std.aub**)((nint)num + 8));
                std.aub* v2 = num;
                num = *(std.aub**)num;
                pea((std.aud*)(nint)a, v2);

                if (*(sbyte*)((nint)num + 13) != 0)
                    break;
            }
        }

        *(int*)((nint)v3 + 4) = (int)v3;
        *(int*)v3 = (int)v3;
        *(int*)((nint)v3 + 8) = (int)v3;
        *(int*)((nint)a + 4) = 0;
    }
    /// <summary>
    /// Returns the most nodes allowed, 134217727; times 32 bytes that is 4294967264, which still
    /// fits in uint.
    /// </summary>
    internal static unsafe uint pfs(std.aua* a)
    {
        return 134217727u;
    }
    internal static unsafe std.auo* pfu(std.auo* a, std.aub* A_0, std.auc* A_1)
    {
        *(int*)a = (int)A_0;
        return a;
    }
    internal static unsafe std.aub** pfw(std.aub** _Val)
    {
        return _Val;
    }
    internal static unsafe void pfx(std.aub** _Obj, std.aub** a)
    {
        *(int*)_Obj = *(int*)a;
    }
    /// <summary>
    /// Stores a new 32-byte block at offset 4 without freeing anything that was there before.
    /// </summary>
    internal static unsafe void pfy(std.auk* a)
    {
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 4) = (int)@new(32u);
    }
    internal static unsafe std.auk* pfz(std.auk* a, std.aud* _Al_)
    {
        *(int*)a = (int)_Al_;
        *(int*)((nint)a + 4) = 0;
        return a;
    }
    internal static unsafe void pga(std.auc* a, std.aub* _Ptr)
    {
    }
    internal static unsafe std.auc* pgd(std.auc* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }
    internal static unsafe uint pge(std.aud* A_0)
    {
        return 134217727u;
    }
    /// <summary>
    /// Allocates _Count nodes of 32 bytes. It follows the same zero, small and 4096-byte-or-larger
    /// paths as oux, and its limit keeps _Count &lt;&lt; 5 from wrapping.
    /// </summary>
    internal static unsafe std.aub* pgf(std.aud* a, uint _Count)
    {
        if (_Count > 134217727u)
        {
            hrl();
        }

        uint num = _Count << 5;
        void* result2;

        if (num == 0)
        {
            result2 = null;
        }
        else if (num >= 4096)
        {
            result2 = hrm(num);
        }
        else
        {
            result2 = @new((uint)num);
        }

        return (std.aub*)(nint)result2;
    }
    /// <summary>
    /// Does the same as pfq: adds 35 bytes and checks the start pointer for blocks of 4096 bytes or
    /// more before calling delete.
    /// </summary>
    internal static unsafe void pgg(std.aud* a, std.aub* _Ptr, uint _Count)
    {
        uint num = _Count << 5;
        uint num2;
        void* value = (void*)_Ptr;

        if (num >= 4096)
        {
            num += 35;
            num2 = (uint)(*(int*)((nint)_Ptr - 4));
            if ((nuint)((nint)_Ptr - (int)num2 - 4) <= 31)
            {
                value = (void*)num2;
            }
            else
            {
                _invoke_watson(null, null, null, 0u, 0u);
            }
        }

        delete(value, num);
    }
    internal static unsafe std.aud* pgh(std.aud* a)
    {
        return a;
    }
    internal static unsafe std.aud* rat(std.aua* a)
    {
        return (std.aud*)(nint)a;
    }
    internal static unsafe std.chrono.akg* msk(std.chrono.akg* a)
    {
        *(long*)a = 0L;
        return a;
    }
    internal static unsafe std.aud* rau(std.aul* a)
    {
        return (std.aud*)(nint)a;
    }
    internal static unsafe std.chrono.akh* pgk(std.chrono.akh* a)
    {
        *(long*)a = 0L;
        return a;
    }
    internal static unsafe void delete(void* A_0, void* A_1, w.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, w.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// The three readers below return a byte flag at offset 96 and two 64-bit values at offsets 24
    /// and 32 of the progress object.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool pgw(CProgessInfo* a)
    {
        return *(sbyte*)((nint)a + 96) != 0;
    }
    internal static unsafe long pgx(CProgessInfo* a)
    {
        return *(long*)((nint)a + 24);
    }
    internal static unsafe long pgy(CProgessInfo* a)
    {
        return *(long*)((nint)a + 32);
    }
    internal static unsafe uint pgz(CRestoreController* a)
    {
        return (uint)(*(int*)((nint)a + 68));
    }
    internal static unsafe CRestoreThread* phd(CRestoreThread* a)
    {
        return a;
    }
    internal static unsafe void phe(CRestoreThread* a)
    {

    }
    internal static unsafe void delete(void* A_0, void* A_1, u.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, u.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe CSelectiveSyncManager* pho(CSelectiveSyncManager* a)
    {
        return a;
    }
    internal static unsafe void php(CSelectiveSyncManager* a)
    {
    }
    internal static unsafe std.wz* qyc(std.wx* a, std.wz* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }
    /// <summary>
    /// Calls qmj on every 4-byte element from begin to end, then sets end equal to begin. The
    /// capacity and storage stay as they are. An already empty vector is left alone.
    /// </summary>
    internal static unsafe void phz(std.pd* a)
    {
        ATL.it* v4;
        int num;
        int v2 = *(int*)a;
        int num2 = *(int*)((nint)a + 4);

        if (v2 != num2)
        {
            num = num2;
            v4 = (ATL.it*)(nint)v2;

            if ((nint)v4 != num)
            {
                do
                {
                    qmj(v4);
                    v4 = (ATL.it*)((nint)v4 + 4);
                }
                while ((nint)v4 != num);
            }

            *(int*)((nint)a + 4) = *(int*)a;
        }
    }
    internal static unsafe void qzs(std.pd* a, ATL.it* _Val)
    {
        pia(a, _Val);
    }
    /// <summary>
    /// Appends b. When end is not at capacity, qme constructs the element in place at end, end
    /// moves forward 4 bytes, and the address of the new element is returned. When the vector is
    /// full, pic gets the old end position and does the work.
    /// </summary>
    internal static unsafe ATL.it* pia(std.pd* a, ATL.it* b)
    {
        ATL.it** v5;
        int num;
        uint v3;

        std.pd* v4 = (std.pd*)((nint)a + 4);
        v3 = (uint)(*(int*)v4);

        if ((int)v3 != *(int*)((nint)a + 8))
        {
            v5 = (ATL.it**)v4;
            qme((ATL.it*)*(int*)v5, b);
            num = *(int*)v5;
            int result = num;

            *(int*)v5 = num + 4;
            return (ATL.it*)(nint)result;
        }

        int v6 = (int)v3;
        return pic(a, v6, b);
    }
    /// <summary>
    /// Same in-place append as pia, but with no capacity check, so the caller must already know
    /// there is room.
    /// </summary>
    internal static unsafe ATL.it* pib(std.pd* a, ATL.it* b)
    {
        qme((ATL.it*)*(int*)((nint)a + 4), b);
        int num = *(int*)((nint)a + 4);
        int result = num;
        *(int*)((nint)a + 4) = num + 4;
        return (ATL.it*)(nint)result;
    }
    internal static unsafe void delete(void* A_0, void* A_1, eo.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, eo.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe long pid(CShareFileBackupProgress* a)
    {
        return *(long*)((nint)a + 24);
    }
    internal static unsafe CShareDBHelper* pie(CShareDBHelper* a)
    {
        return a;
    }
    internal static unsafe void pif(CShareDBHelper* a)
    {
    }
    internal static unsafe void delete(void* A_0, void* A_1, av.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, av.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// Returns the event handle kept at offset 48. pjh resets this event once the queue empties.
    /// </summary>
    internal static unsafe void* pit(CSharedDBQueue* a)
    {
        return (void*)*(int*)((nint)a + 48);
    }
    internal static unsafe void delete(void* A_0, void* A_1, fh.__clr_placement_new_t A_2)
    {
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, fh.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// Removes one record from the queue while holding the critical section at offset 24. It reads
    /// the front value from the container at offset 4, removes it with kcf and adds one to the
    /// counter at offset 56.
    /// </summary>
    internal static unsafe _IdrRecordEx* pjh(CSharedDBQueue* a)
    {
        CSharedDBQueue* ptr;
        int num;
        CSharedDBQueue* a_3 = (CSharedDBQueue*)((nint)a + 24);
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)(nint)a_3);
        ptr = (CSharedDBQueue*)((nint)a + 4);
        // The front value must be copied before kcf, because the removal may release the slot it
        // lives in.
        num = *(int*)kch((std.abx*)(nint)ptr);
        kcf((std.abx*)(nint)ptr);
        *(int*)((nint)a + 56) = *(int*)((nint)a + 56) + 1;

        // When the count at offset 20 falls to zero, the event at offset 48 is reset. The reset
        // happens inside the lock, so a record added at the same moment cannot be missed.
        if (*(int*)((nint)a + 20) == 0)
        {
            ResetEvent((void*)*(int*)((nint)a + 48));
        }

        // The lock is released only after the counter and the event are updated, so other threads
        // never see them halfway through.
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)(nint)a_3);
        return (_IdrRecordEx*)(nint)num;
    }
    internal static unsafe CSharedFolderCmdGenerator* pjk(CSharedFolderCmdGenerator* a)
    {
        return a;
    }
}
