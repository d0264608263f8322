internal partial class Module1
{
    /// <summary>
    /// Reads the first 32-bit word of the holder at a and returns it as the ISyncDisable pointer
    /// the holder keeps. The holder itself is left unchanged.
    /// </summary>
    internal static unsafe ISyncDisable* lug(std.aga* a)
    {
        return (ISyncDisable*)*(uint*)a;
    }

    /// <summary>
    /// Returns its argument unchanged. lun, luq, luu, lvg, lwc, lxp, lxt, lxu, lxw and lye are the
    /// same kind of pass-through for their own types.
    /// </summary>
    internal static unsafe uint* lum(uint* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ATL.it* lun(ATL.it* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Makes the holder a keep _Ptr by storing it as its only word, then returns a for chaining.
    /// Any pointer a already held is overwritten and is not freed.
    /// </summary>
    internal static unsafe std.afz* lup(std.afz* a, CDisableSync* _Ptr)
    {
        *(uint*)a = (uint)_Ptr;
        return a;
    }

    internal static unsafe std.agd* luq(std.agd* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the pointer stored at b into the first word of a. The tag and _Val1 only select this
    /// overload and are never read.
    /// </summary>
    internal static unsafe std.age* lur(std.age* a, std._One_then_variadic_args_t unused, std.agd* _Val1, CDisableSync** b)
    {
        *(uint*)a = *(uint*)b;
        return a;
    }

    internal static unsafe d.hn* luu(d.hn* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.agd* luw(std.agf* a)
    {
        return (std.agd*)a;
    }

    /// <summary>
    /// Gives up ownership: returns the pointer held by a and sets the holder to zero. If a held p,
    /// the call returns p and a then holds 0, so a later release of a frees nothing.
    /// </summary>
    internal static unsafe CDisableSync* lux(std.afz* a)
    {
        uint b = *(uint*)a;
        *(uint*)a = 0;
        return (CDisableSync*)b;
    }

    internal static unsafe std.agd* luy(std.afz* a)
    {
        return (std.agd*)a;
    }

    internal static unsafe std.agg* lva(std.age* a)
    {
        return (std.agg*)a;
    }

    internal static unsafe std.agg* lvc(std.agg* a, std.agd* unused)
    {
        return a;
    }

    /// <summary>
    /// Same single-word copy as lur, for the overload chosen by the zero-argument tag.
    /// </summary>
    internal static unsafe std.agf* lvf(std.agf* a, std._Zero_then_variadic_args_t unused, CDisableSync** b)
    {
        *(uint*)a = *(uint*)b;
        return a;
    }

    internal static unsafe CDisableSync** lvg(CDisableSync** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange: the word at _Val is replaced by the word at _New_val, and the previous value is
    /// returned. With old p and new q, *_Val becomes q and p is returned, so the caller now handles
    /// p.
    /// </summary>
    internal static unsafe CDisableSync* lvl(CDisableSync** _Val, void** _New_val)
    {
        uint a = *(uint*)_Val;
        *(uint*)_Val = *(uint*)_New_val;
        return (CDisableSync*)a;
    }

    /// <summary>
    /// Releases ownership like lux: returns the held pointer and zeroes the holder. lvp and lvs do
    /// the same for their holder types.
    /// </summary>
    internal static unsafe std.agp* lvm(std.agl* a)
    {
        uint b = *(uint*)a;
        *(uint*)a = 0;
        return (std.agp*)b;
    }

    /// <summary>
    /// Reads the held pointer without releasing it, so ownership stays with the holder. lvq and lvt
    /// do the same.
    /// </summary>
    internal static unsafe std.agp* lvn(std.agl* a)
    {
        return (std.agp*)*(uint*)a;
    }

    /// <summary>
    /// Frees the held 12-byte block when the held word is nonzero. Unlike lvu, no qmj call runs
    /// first, and the slot keeps its old value.
    /// </summary>
    internal static unsafe void lvo(std.agl* a)
    {
        uint b = *(uint*)a;
        if (b != 0)
        {
            delete((void*)b, 12);
        }
    }

    internal static unsafe std.agq* lvp(std.agk* a)
    {
        uint b = *(uint*)a;
        *(uint*)a = 0;
        return (std.agq*)b;
    }

    internal static unsafe std.agq* lvq(std.agk* a)
    {
        return (std.agq*)*(uint*)a;
    }

    internal static unsafe std.agr* lvs(std.agj* a)
    {
        uint b = *(uint*)a;
        *(uint*)a = 0;
        return (std.agr*)b;
    }

    internal static unsafe std.agr* lvt(std.agj* a)
    {
        return (std.agr*)*(uint*)a;
    }

    /// <summary>
    /// Destroys the owned object when the slot is nonzero. It runs qmj on the object, viewed as
    /// ATL.it at offset 0, and then frees the 12-byte block. The slot is not cleared, so the holder
    /// must not be released a second time.
    /// </summary>
    internal static unsafe void lvu(std.agj* a)
    {
        std.agr* b;
        uint c = *(uint*)a;
        if (c != 0)
        {
            b = (std.agr*)c;
            // qmj must run before delete, because it reads the object that delete returns to the
            // heap.
            qmj((ATL.it*)b);
            delete(b, 12);
        }
    }

    /// <summary>
    /// Stores _Ptr as the holder's only word without freeing any earlier pointer. lwe and lwl work
    /// the same way.
    /// </summary>
    internal static unsafe std.agj* lvw(std.agj* a, std.agr* _Ptr)
    {
        *(uint*)a = (uint)_Ptr;
        return a;
    }

    /// <summary>
    /// Returns the address of the second member of the agr block, 4 bytes past its start. lwa
    /// returns the first member at offset 0.
    /// </summary>
    internal static unsafe uint* lvz(std.agr* _Tuple)
    {
        return (uint*)((uint)_Tuple + 4);
    }

    internal static unsafe ATL.it* lwa(std.agr* _Tuple)
    {
        return (ATL.it*)_Tuple;
    }

    internal static unsafe CDisableSync** lwc(CDisableSync** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.agk* lwe(std.agk* a, std.agq* _Ptr)
    {
        *(uint*)a = (uint)_Ptr;
        return a;
    }

    /// <summary>
    /// Treats the word 4 bytes into the agq block as an ATL.it. lwi below returns offset 0.
    /// </summary>
    internal static unsafe ATL.it* lwh(std.agq* _Tuple)
    {
        return (ATL.it*)((uint)_Tuple + 4);
    }

    internal static unsafe ATL.it* lwi(std.agq* _Tuple)
    {
        return (ATL.it*)_Tuple;
    }

    internal static unsafe std.agl* lwl(std.agl* a, std.agp* _Ptr)
    {
        *(uint*)a = (uint)_Ptr;
        return a;
    }

    /// <summary>
    /// Gives the char* slot 4 bytes into the agp block. lwo gives the slot at offset 0.
    /// </summary>
    internal static unsafe char** lwn(std.agp* _Tuple)
    {
        return (char**)((uint)_Tuple + 4);
    }

    internal static unsafe char** lwo(std.agp* _Tuple)
    {
        return (char**)_Tuple;
    }

    /// <summary>
    /// Exchange for agp pointers: stores the new word and returns the old one. lwr, lws and mcs are
    /// the same for their types.
    /// </summary>
    internal static unsafe std.agp* lwq(std.agp** _Val, void** _New_val)
    {
        uint a = *(uint*)_Val;
        *(uint*)_Val = *(uint*)_New_val;
        return (std.agp*)a;
    }

    internal static unsafe std.agq* lwr(std.agq** _Val, void** _New_val)
    {
        uint a = *(uint*)_Val;
        *(uint*)_Val = *(uint*)_New_val;
        return (std.agq*)a;
    }

    internal static unsafe std.agr* lws(std.agr** _Val, void** _New_val)
    {
        uint a = *(uint*)_Val;
        *(uint*)_Val = *(uint*)_New_val;
        return (std.agr*)a;
    }

    internal static unsafe std.agz* lwt(std.agy* a)
    {
        return (std.agz*)a;
    }

    /// <summary>
    /// Frees _Ptr as a 12-byte block without a null check and without calling qmj. The argument a
    /// is not read.
    /// </summary>
    internal static unsafe void lwu(std.agz* a, std.agp* _Ptr)
    {
        delete(_Ptr, 12);
    }

    internal static unsafe std.ahb* lwv(std.aha* a)
    {
        return (std.ahb*)a;
    }

    internal static unsafe std.ahd* lwx(std.ahc* a)
    {
        return (std.ahd*)a;
    }

    /// <summary>
    /// Destroys and frees the block when _Ptr is non-null: qmj runs first, then the 12-byte free. A
    /// null pointer does nothing.
    /// </summary>
    internal static unsafe void lwy(std.ahd* a, std.agr* _Ptr)
    {
        std.agr* b = _Ptr;
        if (_Ptr != null)
        {
            qmj((ATL.it*)_Ptr);
            delete(_Ptr, 12);
        }
    }

    internal static unsafe void lwz(std.agr* a)
    {
        qmj((ATL.it*)a);
    }

    /// <summary>
    /// Runs qmj on a, and also frees it as a 12-byte block only when bit 0 of A_0 is set. A_0 = 1
    /// destroys and frees, while A_0 = 0 or 2 only runs qmj. a is returned in both cases, so once
    /// freed it must not be dereferenced.
    /// </summary>
    internal static unsafe void* lxc(std.agr* a, uint A_0)
    {
        qmj((ATL.it*)a);
        if ((A_0 & 1) != 0)
        {
            delete(a, 12);
        }

        return a;
    }

    internal static unsafe void lxd(std.ahg* a)
    {
        qmj((ATL.it*)a);
    }

    internal static unsafe void lxf(std.ahi* a)
    {
        qmj((ATL.it*)a);
    }

    internal static unsafe void lxg(std.ahj* a)
    {
        qmj((ATL.it*)a);
    }

    /// <summary>
    /// Copies the pointer at b into a. lxk and lxm do the same for their holder types.
    /// </summary>
    internal static unsafe std.ahc* lxi(std.ahc* a, std._Zero_then_variadic_args_t unused, std.agr** b)
    {
        *(uint*)a = *(uint*)b;
        return a;
    }

    internal static unsafe std.aha* lxk(std.aha* a, std._Zero_then_variadic_args_t unused, std.agq** b)
    {
        *(uint*)a = *(uint*)b;
        return a;
    }

    internal static unsafe std.agy* lxm(std.agy* a, std._Zero_then_variadic_args_t unused, std.agp** b)
    {
        *(uint*)a = *(uint*)b;
        return a;
    }

    internal static unsafe std.agr** lxp(std.agr** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.agq** lxt(std.agq** _Arg)
    {
        return _Arg;
    }

    internal static unsafe char** lxu(char** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Builds a two-word pair. The pointer at b goes to offset 0 and the pointer at _This_arg to
    /// offset 4, which is the reverse of the parameter order.
    /// </summary>
    internal static unsafe std.ahp* lxv(std.ahp* a, std._Exact_args_t unused, char** _This_arg, char** b)
    {
        *(uint*)a = *(uint*)b;
        *(uint*)((uint)a + 4) = *(uint*)_This_arg;
        return a;
    }

    internal static unsafe std.agp** lxw(std.agp** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Initializes a by passing it with _This_arg to qme. lxz, lya and lyd do the same for their
    /// types.
    /// </summary>
    internal static unsafe std.ahi* lxx(std.ahi* a, std._Exact_args_t unused, ATL.it* _This_arg)
    {
        qme((ATL.it*)a, _This_arg);
        return a;
    }

    internal static unsafe std.ahr* lxy(std.ahr* a, uint* _Arg)
    {
        *(uint*)a = *(uint*)_Arg;
        return a;
    }

    internal static unsafe std.ahi* lxz(std.ahi* a, std._Exact_args_t unused, ATL.it* _This_arg)
    {
        qme((ATL.it*)a, _This_arg);
        return a;
    }

    internal static unsafe std.ahj* lya(std.ahj* a, ATL.it* _Arg)
    {
        qme((ATL.it*)a, (ATL.it*)_Arg);
        return a;
    }

    internal static unsafe std.ahs* lyb(std.ahs* a, std._Exact_args_t unused, char** _This_arg)
    {
        *(uint*)a = *(uint*)_This_arg;
        return a;
    }

    internal static unsafe std.aht* lyc(std.aht* a, char** _Arg)
    {
        *(uint*)a = *(uint*)_Arg;
        return a;
    }

    internal static unsafe std.ahj* lyd(std.ahj* a, ATL.it* _Arg)
    {
        qme((ATL.it*)a, (ATL.it*)_Arg);
        return a;
    }

    internal static unsafe uint* lye(uint* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Forwards to the wide-character MoveFileW, so both names must be null-terminated UTF-16
    /// strings. Its nonzero-or-zero result is passed through unchanged.
    /// </summary>
    internal static unsafe int MoveFile(char* lpExistingFileName, char* lpNewFileName)
    {
        return MoveFileW(lpExistingFileName, lpNewFileName);
    }

    /// <summary>
    /// Reads the 32-bit int stored 128 bytes into the CRestoreMap object.
    /// </summary>
    internal static unsafe int lyf(CRestoreMap* a)
    {
        return *(int*)((uint)a + 128);
    }

    internal static unsafe void delete(void* A_0, void* A_1, ad.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Placement new: allocates nothing and returns _Where, so an object is built in memory the
    /// caller supplies. The size argument is ignored.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, ad.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe EvsCommandGenerator* lyg(EvsCommandGenerator* a)
    {
        return a;
    }

    /// <summary>
    /// Builds command-line arguments for a validate-and-encode run from a new CUserInfo. lby(kzz())
    /// decides whether --acl is prepended; otherwise both branches produce the same text.
    /// </summary>
    internal static string lyi()
    {
        CUserInfo userInfo = new CUserInfo();
        string arguments;
        if (lby(kzz()))
        {
            string userName = userInfo.userName;
            string passwordFile = userInfo.passWord;
            // Format index 1 is the user name and index 0 is the passWord value. The user name
            // therefore appears first in the output even though it is the second argument: user u
            // and value p give --user="u" --password-file="p". Both are escaped because they sit
            // inside double quotes.
            arguments = System.String.Format("--acl --validate2 --encode --user=\"{1}\" --password-file=\"{0}\"", EscapeArgument(passwordFile), EscapeArgument(userName));
        }
        else
        {
            string userName = userInfo.userName;
            string passwordFile = userInfo.passWord;
            arguments = System.String.Format("--validate2 --encode --user=\"{1}\" --password-file=\"{0}\"", EscapeArgument(passwordFile), EscapeArgument(userName));
        }

        return arguments;
    }

    /// <summary>
    /// Builds --getServerAddress arguments. The user name is a quoted positional argument and the
    /// passWord value goes to --password-file. --acl is prepended only when lby(kzz()) is true.
    /// </summary>
    internal static string lyj()
    {
        CUserInfo userInfo = new CUserInfo();
        string arguments;

        if (lby(kzz()))
        {
            string passwordFile = userInfo.passWord;
            string userName = userInfo.userName;
            arguments = System.String.Format("--acl --getServerAddress --encode \"{0}\" --password-file=\"{1}\"", EscapeArgument(userName), EscapeArgument(passwordFile));
        }
        else
        {
            string passwordFile = userInfo.passWord;
            string userName = userInfo.userName;
            arguments = System.String.Format("--getServerAddress --encode \"{0}\" --password-file=\"{1}\"", EscapeArgument(userName), EscapeArgument(passwordFile));
        }

        return arguments;
    }

    /// <summary>
    /// Returns String.Empty, so callers get no extra arguments from this builder.
    /// </summary>
    internal static string lyk()
    {
        return System.String.Empty;
    }

    internal static string lyv(string filelistPath)
    {
        CUserInfo userInfo = new CUserInfo();
        object[] formatArgs;
        string serverName;
        if (lcc(kzz()))
        {
            serverName = userInfo.ServerName;
        }
        else
        {
            serverName = userInfo.SyncServerDNS;
        }

        string arguments;
        if (lby(kzz()))
        {
            // The index order must match the format string: 0 password file, 1 file list, 2 user,
            // 3 server, 4 OutOfBoxFolder, 5 local machine name, 6 encryption key. Only indexes 0,
            // 1, 2 and 6 are escaped, being the ones inside double quotes; 3 to 5 are inserted
            // unchanged.
            formatArgs = new object[7];
            formatArgs[0] = EscapeArgument(userInfo.passWord);
            formatArgs[1] = EscapeArgument(filelistPath);
            formatArgs[2] = EscapeArgument(userInfo.userName);
            formatArgs[3] = serverName;
            formatArgs[4] = userInfo.OutOfBoxFolder;
            formatArgs[5] = System.Environment.MachineName;
            formatArgs[6] = EscapeArgument(userInfo.encrytionKey);
            arguments = System.String.Format("--acl --attrib-ornt2 --password-file=\"{0}\" --pvt-key=\"{6}\" --files-from=\"{1}\" \"{2}\"@{3}::home/{4}/{5}", formatArgs);
        }
        else
        {
            // Same array as above. The only difference in output is that --acl is left out.
            formatArgs = new object[7];
            formatArgs[0] = EscapeArgument(userInfo.passWord);
            formatArgs[1] = EscapeArgument(filelistPath);
            formatArgs[2] = EscapeArgument(userInfo.userName);
            formatArgs[3] = serverName;
            formatArgs[4] = userInfo.OutOfBoxFolder;
            formatArgs[5] = System.Environment.MachineName;
            formatArgs[6] = EscapeArgument(userInfo.encrytionKey);
            arguments = System.String.Format("--attrib-ornt2 --password-file=\"{0}\" --pvt-key=\"{6}\" --files-from=\"{1}\" \"{2}\"@{3}::home/{4}/{5}", formatArgs);
        }

        return arguments;
    }

    /// <summary>
    /// Escapes a value placed inside double quotes on a Windows command line, where backslashes
    /// only matter before a quote or the closing quote. Backslashes are counted instead of written,
    /// then emitted according to what follows them. Null or empty input is returned as is, and
    /// String.Format renders null as empty text.
    /// </summary>
    private static string EscapeArgument(string value)
    {
        if (System.String.IsNullOrEmpty(value))
        {
            return value;
        }

        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        int backslashes = 0;
        foreach (char ch in value)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }

            // Before a quote, the pending backslashes are doubled and one more is added to escape
            // the quote itself. For a\"b, one pending backslash gives 1*2+1 = 3, so the output is
            // a\\\"b.
            if (ch == '"')
            {
                builder.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                // Before any other character the pending backslashes carry no special meaning and
                // are written unchanged, so a\b stays a\b.
                builder.Append('\\', backslashes);
            }

            builder.Append(ch);
            // The count is reset after each non-backslash character, so only an unbroken run
            // counts toward the next quote.
            backslashes = 0;
        }

        // Trailing backslashes are doubled so they cannot escape the closing quote the caller
        // adds: C:\dir\ becomes C:\dir\\.
        builder.Append('\\', backslashes * 2);
        return builder.ToString();
    }

    internal static unsafe void delete(void* A_0, void* A_1, dv.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, dv.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, m.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe CExplorerWorker* lzt(CExplorerWorker* a)
    {
        return a;
    }

    /// <summary>
    /// Has an empty body, so calling it releases nothing. mak, meg, mdk and mdv are empty in the
    /// same way.
    /// </summary>
    internal static unsafe void lzu(CExplorerWorker* a)
    {
    }

    internal static unsafe void delete(void* A_0, void* A_1, ee.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, ee.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Blocks the calling thread until the byte 20 bytes into the container becomes nonzero,
    /// checking once per second. It never times out, and it returns true once the byte is set.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mai(CExpRefreshContainer* a)
    {
        if (*(sbyte*)((uint)a + 20) == 0)
        {
            do
            {
                Sleep(1000);
            } while (*(sbyte*)((uint)a + 20) == 0);
        }

        return true;
    }

    internal static unsafe CExpRefreshThread* maj(CExpRefreshThread* a)
    {
        return a;
    }

    internal static unsafe void mak(CExpRefreshThread* a)
    {
    }

    internal static unsafe void delete(void* A_0, void* A_1, ec.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, ec.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Forwards to maq with 0 as the first argument, passing hwnd and lParam through.
    /// </summary>
    internal static unsafe int mar(HWND__* hwnd, int lParam)
    {
        return maq(0, hwnd, lParam);
    }

    /// <summary>
    /// Reinterprets the address of an interface pointer as void** for calls that fill a generic out
    /// pointer. mbc and mbd do the same for their interface types.
    /// </summary>
    internal static unsafe void** mbb(IWebBrowserApp** pp)
    {
        return (void**)pp;
    }

    internal static unsafe void** mbc(IShellFolderViewDual** pp)
    {
        return (void**)pp;
    }

    internal static unsafe void** mbd(Folder2** pp)
    {
        return (void**)pp;
    }

    /// <summary>
    /// Reads the single word of the smart-pointer holder. mbf returns the holder's own address as
    /// the slot, and mbg returns the held pointer. The same trio repeats below for the other
    /// holders.
    /// </summary>
    internal static unsafe ATL.aig* mbe(ATL.aif* a)
    {
        return (ATL.aig*)*(uint*)a;
    }

    internal static unsafe FolderItem** mbf(ATL.aif* a)
    {
        return (FolderItem**)a;
    }

    internal static unsafe FolderItem* mbg(ATL.aif* a)
    {
        return (FolderItem*)*(uint*)a;
    }

    /// <summary>
    /// Resets the holder to a null pointer and returns it. The other one-word initializers in this
    /// class (mbn, mbs, mcw and the rest) work the same way.
    /// </summary>
    internal static unsafe ATL.aie* mbi(ATL.aie* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aii* mbj(ATL.aih* a)
    {
        return (ATL.aii*)*(uint*)a;
    }

    internal static unsafe Folder2** mbk(ATL.aih* a)
    {
        return (Folder2**)a;
    }

    internal static unsafe Folder2* mbl(ATL.aih* a)
    {
        return (Folder2*)*(uint*)a;
    }

    internal static unsafe ATL.aid* mbn(ATL.aid* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aik* mbo(ATL.aij* a)
    {
        return (ATL.aik*)*(uint*)a;
    }

    internal static unsafe Folder** mbp(ATL.aij* a)
    {
        return (Folder**)a;
    }

    internal static unsafe Folder* mbq(ATL.aij* a)
    {
        return (Folder*)*(uint*)a;
    }

    internal static unsafe ATL.aic* mbs(ATL.aic* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aim* mbt(ATL.ail* a)
    {
        return (ATL.aim*)*(uint*)a;
    }

    internal static unsafe IShellFolderViewDual** mbu(ATL.ail* a)
    {
        return (IShellFolderViewDual**)a;
    }

    internal static unsafe IShellFolderViewDual* mbv(ATL.ail* a)
    {
        return (IShellFolderViewDual*)*(uint*)a;
    }

    internal static unsafe ATL.aib* mbx(ATL.aib* a)
    {
        *(uint*)a = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mby(ATL.ain* a)
    {
        // True only when the holder's pointer is null. mcm is the same test.
        return *(uint*)a == 0;
    }

    internal static unsafe ATL.aio* mbz(ATL.ain* a)
    {
        return (ATL.aio*)*(uint*)a;
    }

    internal static unsafe IWebBrowserApp** mca(ATL.ain* a)
    {
        return (IWebBrowserApp**)a;
    }

    internal static unsafe ATL.aia* mcc(ATL.aia* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aiq* mce(ATL.aip* a)
    {
        return (ATL.aiq*)*(uint*)a;
    }

    internal static unsafe ATL.ahz* mcg(ATL.ahz* a)
    {
        *(uint*)a = 0;
        return a;
    }

    /// <summary>
    /// The three-word vector used from here on keeps the first element at offset 0, one past the
    /// last element at offset 4, and the end of capacity at offset 8. mch returns the offset 4
    /// pointer.
    /// </summary>
    internal static unsafe HWND__** mch(std.ahx* a)
    {
        return (HWND__**)*(uint*)((uint)a + 4);
    }

    /// <summary>
    /// Returns the pointer to the first element, at offset 0.
    /// </summary>
    internal static unsafe HWND__** mci(std.ahx* a)
    {
        return (HWND__**)*(uint*)a;
    }

    /// <summary>
    /// Forwards the add of _Val to mcq.
    /// </summary>
    internal static unsafe void mcj(std.ahx* a, HWND__** _Val)
    {
        mcq(a, _Val);
    }

    /// <summary>
    /// Releases the vector's storage through mdd.
    /// </summary>
    internal static unsafe void mck(std.ahx* a)
    {
        mdd(a);
    }

    /// <summary>
    /// Move construction: takes the three pointers from _Right, zeroing each one in _Right, and
    /// writes them into a. _Right ends empty, so destroying it later frees nothing.
    /// </summary>
    internal static unsafe std.ahx* mcl(std.ahx* a, std.ahx* _Right)
    {
        HWND__** b;
        HWND__** c;
        HWND__** g = (HWND__**)*(uint*)((uint)_Right + 8);
        *(uint*)((uint)_Right + 8) = 0;
        c = (HWND__**)*(uint*)((uint)_Right + 4);
        *(uint*)((uint)_Right + 4) = 0;
        b = (HWND__**)*(uint*)_Right;
        *(uint*)_Right = 0;
        *(uint*)a = (uint)b;
        *(uint*)((uint)a + 4) = (uint)c;
        *(uint*)((uint)a + 8) = (uint)g;
        return a;
    }

    /// <summary>
    /// Initializes an empty vector with all three pointers null.
    /// </summary>
    internal static unsafe std.ahx* mcl(std.ahx* a)
    {
        *(uint*)a = 0;
        *(uint*)((uint)a + 4) = 0;
        *(uint*)((uint)a + 8) = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mcm(ATL.air* a)
    {
        return *(uint*)a == 0;
    }

    internal static unsafe ATL.ais* mcn(ATL.air* a)
    {
        return (ATL.ais*)*(uint*)a;
    }

    internal static unsafe IDispatch** mco(ATL.air* a)
    {
        return (IDispatch**)a;
    }

    internal static unsafe HWND__** mcp(HWND__** _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe std.ait* mcr(std.ait* _Arg)
    {
        return _Arg;
    }

    internal static unsafe HWND__** mcs(HWND__*** _Val, void** _New_val)
    {
        uint a = *(uint*)_Val;
        *(uint*)_Val = *(uint*)_New_val;
        return (HWND__**)a;
    }

    /// <summary>
    /// Copies the pointers found at b, c and g into first, last and end of a. The tag and _Val1
    /// only choose the overload.
    /// </summary>
    internal static unsafe std.aiu* mct(std.aiu* a, std._One_then_variadic_args_t unused, std.ait* _Val1, HWND__*** b, HWND__*** c, HWND__*** g)
    {
        *(uint*)a = *(uint*)b;
        *(uint*)((uint)a + 4) = *(uint*)c;
        *(uint*)((uint)a + 8) = *(uint*)g;
        return a;
    }

    internal static unsafe std.aiu* mcv(std.aiu* a, std._Zero_then_variadic_args_t A_0)
    {
        *(uint*)a = 0;
        *(uint*)((uint)a + 4) = 0;
        *(uint*)((uint)a + 8) = 0;
        return a;
    }

    internal static unsafe ATL.aif* mcw(ATL.aif* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aih* mcx(ATL.aih* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aij* mcy(ATL.aij* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.ail* mcz(ATL.ail* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.ain* mda(ATL.ain* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aip* mdb(ATL.aip* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe std.ait* mdc(std.ahx* a)
    {
        return (std.ait*)a;
    }

    /// <summary>
    /// Frees the vector's buffer and empties it. Nothing happens when the first pointer is null.
    /// </summary>
    internal static unsafe void mdd(std.ahx* a)
    {
        uint b;
        HWND__** c;
        uint g;
        uint h;
        HWND__*** n = (HWND__***)((uint)a + 4);
        g = *(uint*)a;
        if (g != 0)
        {
            c = (HWND__**)g;
            // The byte size is end of capacity minus first, rounded down to a multiple of 4. For
            // example, 1100 slots give 4400 bytes, which reaches the 4096 threshold, so 4435 is
            // passed to delete.
            b = (*(uint*)((uint)a + 8) - g) >> 2 << 2;
            if (b >= 4096)
            {
                b = b + 35;
                // For large buffers, the word just before the first element holds the real block
                // start.
                h = *(uint*)((uint)c - 4);
                // Since c - h - 4 <= 31, h must lie 4 to 35 bytes before c. Any other distance
                // calls _invoke_watson.
                if ((uint)c - h - 4 <= (1 << 5) - 1)
                {
                    c = (HWND__**)h;
                }
                else
                {
                    _invoke_watson(0, 0, 0, 0, 0);
                }
            }

            delete(c, b);
            *(uint*)a = 0;
            *(uint*)n = 0;
            *(uint*)((uint)a + 8) = 0;
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ait* mde(std.ait* a, std.ait* A_0)
    {
        return a;
    }

    internal static unsafe HWND__** mdf(HWND__** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ait* mdi(std.ait* _Arg)
    {
        return _Arg;
    }

    internal static unsafe HWND__*** mdj(HWND__*** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void mdk(HWND__** _First, HWND__** _Last, std.ait* _Al)
    {
    }

    internal static unsafe std.ait* mdl(std.aiu* a)
    {
        return (std.ait*)a;
    }

    /// <summary>
    /// Writes first, last and end into the three-word block.
    /// </summary>
    internal static unsafe std.aiv* mdm(std.aiv* a, HWND__** _First, HWND__** _Last, HWND__** _End)
    {
        *(uint*)a = (uint)_First;
        *(uint*)((uint)a + 4) = (uint)_Last;
        *(uint*)((uint)a + 8) = (uint)_End;
        return a;
    }

    internal static unsafe std.aiv* mdm(std.aiv* a)
    {
        *(uint*)a = 0;
        *(uint*)((uint)a + 4) = 0;
        *(uint*)((uint)a + 8) = 0;
        return a;
    }

    /// <summary>
    /// Frees a block of _Count pointers by the same rule as mdd: _Count*4 bytes, with the
    /// large-block adjustment at 4096 bytes or more. _Count must match the allocation, because it
    /// decides which path runs: 1024 pointers make 4096 bytes and take the adjusted path.
    /// </summary>
    internal static unsafe void mdn(std.ait* A_0, HWND__** _Ptr, uint _Count)
    {
        uint a = _Count << 2;
        uint b;
        void* c = _Ptr;
        if (a >= 4096)
        {
            a = a + 35;
            b = *(uint*)((uint)_Ptr - 4);
            if ((uint)_Ptr - b - 4 <= (1 << 5) - 1)
            {
                c = (void*)b;
            }
            else
            {
                _invoke_watson(0, 0, 0, 0, 0);
            }
        }

        delete(c, a);
    }

    internal static unsafe std.ait* mde(std.ait* a)
    {
        return a;
    }

    internal static unsafe void mdo(HWND__** _Obj, HWND__** a)
    {
        *(uint*)_Obj = *(uint*)a;
    }

    internal static unsafe HWND__** mdp(std.ait* _Al, uint* _Count)
    {
        uint a;
        void* b;
        uint c = *(uint*)_Count;
        if (c > 1073741823)
        {
            hrl();
        }

        a = c << 2;
        if (a == 0)
        {
            b = null;
        }
        else if (a >= 4096)
        {
            b = hrm(a);
        }
        else
        {
            b = @new(a);
        }

        return (HWND__**)b;
    }

    internal static unsafe HWND__** mdq(HWND__** _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Stores the pointer found at a into the slot _Ptr. meo and mdo do the same.
    /// </summary>
    internal static unsafe void mdr(std.ait* unused, HWND__** _Ptr, HWND__** a)
    {
        *(uint*)_Ptr = *(uint*)a;
    }

    /// <summary>
    /// Copies [_First, _Last) to _Dest through mec and returns the slot after the last copied
    /// element. Copying 3 elements to d returns d plus 12 bytes.
    /// </summary>
    internal static unsafe HWND__** mds(HWND__** _First, HWND__** _Last, HWND__** _Dest, std.ait* _Al)
    {
        mec(_First, _Last, _Dest);
        return (HWND__**)(((uint)_Last - (uint)_First >> 2) * 4 + (uint)_Dest);
    }

    internal static unsafe HWND__** mdt(HWND__*** _It)
    {
        return (HWND__**)*(uint*)_It;
    }

    /// <summary>
    /// Reallocation guard cleanup: when the buffer pointer at offset 4 is non-null, frees it using
    /// the element count stored at offset 8. The large-block rule from mdd applies.
    /// </summary>
    internal static unsafe void mdu(std.ahx._Reallocation_guard* a)
    {
        uint b;
        HWND__** c;
        uint g;
        HWND__** h = (HWND__**)*(uint*)((uint)a + 4);
        if (h != null)
        {
            c = h;
            b = *(uint*)((uint)a + 8) << 2;
            if (b >= 4096)
            {
                b = b + 35;
                g = *(uint*)((uint)c - 4);
                if ((uint)c - g - 4 <= (1 << 5) - 1)
                {
                    c = (HWND__**)g;
                }
                else
                {
                    _invoke_watson(0, 0, 0, 0, 0);
                }
            }

            delete(c, b);
        }
    }

    internal static unsafe void mdv(std.ahx* a, HWND__** unusedFirst, HWND__** unusedLast)
    {
    }

    /// <summary>
    /// Replaces the vector's storage. The old buffer is freed as in mdd, but without zeroing, and
    /// then _Newvec is installed. With _Newsize 3 and _Newcapacity 5, last becomes _Newvec plus 12
    /// bytes and end becomes _Newvec plus 20 bytes.
    /// </summary>
    internal static unsafe void mdx(std.ahx* a, HWND__** _Newvec, uint _Newsize, uint _Newcapacity)
    {
        uint b;
        HWND__** c;
        uint g;
        uint h;
        HWND__*** n = (HWND__***)((uint)a + 4);
        g = *(uint*)a;
        if (g != 0)
        {
            c = (HWND__**)g;
            b = (*(uint*)((uint)a + 8) - g) >> 2 << 2;
            if (b >= 4096)
            {
                b = b + 35;
                h = *(uint*)((uint)c - 4);
                if ((uint)c - h - 4 <= (1 << 5) - 1)
                {
                    c = (HWND__**)h;
                }
                else
                {
                    _invoke_watson(0, 0, 0, 0, 0);
                }
            }

            delete(c, b);
        }

        *(uint*)a = (uint)_Newvec;
        *(uint*)n = (uint)_Newsize * 4 + (uint)_Newvec;
        *(uint*)((uint)a + 8) = (uint)_Newcapacity * 4 + (uint)_Newvec;
    }

    /// <summary>
    /// Chooses a capacity of at least _Newsize by growing the current capacity by half. Capacity 10
    /// gives 15, so _Newsize 11 yields 15 and _Newsize 20 yields 20. An empty vector gives 0, so
    /// _Newsize is used.
    /// </summary>
    internal static unsafe uint mdy(std.ahx* a, uint _Newsize)
    {
        uint b = (*(uint*)((uint)a + 8) - *(uint*)a) >> 2;
        uint c;
        uint g = b >> 1;
        // If adding half would exceed 1073741823, that maximum is returned whatever _Newsize is.
        if (b > 1073741823 - g)
        {
            return 1073741823;
        }
        else
        {
            c = g + b;
        }

        uint h;
        if (c >= _Newsize)
        {
            h = c;
        }
        else
        {
            h = _Newsize;
        }

        return h;
    }

    /// <summary>
    /// Maximum element count. 1073741823 is the largest pointer count whose byte size fits in 32
    /// bits; mei returns the same limit.
    /// </summary>
    internal static unsafe uint mdz(std.ahx* a)
    {
        return 1073741823;
    }

    internal static unsafe HWND__** mea(HWND__** _Val)
    {
        return _Val;
    }

    internal static unsafe HWND__** meb(HWND__** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// The byte count is _Last minus _First, and mem moves that many bytes with memmove, so
    /// overlapping ranges are handled. The element count is passed along, but mem does not use it.
    /// </summary>
    internal static unsafe HWND__** mec(HWND__** _First, HWND__** _Last, HWND__** _Dest)
    {
        int a = (int)((uint)_Last - (uint)_First);
        return mem((sbyte*)_First, _Dest, (uint)a, (uint)(a >> 2));
    }

    internal static unsafe HWND__** med(HWND__*** _Val)
    {
        return (HWND__**)*(uint*)_Val;
    }

    /// <summary>
    /// Copies the second word into the first and returns it.
    /// </summary>
    internal static unsafe HWND__** mef(std.aix* a)
    {
        uint b = *(uint*)((uint)a + 4);
        *(uint*)a = b;
        return (HWND__**)b;
    }

    internal static unsafe void meg(std.aix* unused)
    {
    }

    /// <summary>
    /// Initializes the three-word block: the first two words point at _Dest and the third holds the
    /// allocator pointer.
    /// </summary>
    internal static unsafe std.aix* meh(std.aix* a, HWND__** _Dest, std.ait* _Al_)
    {
        *(uint*)a = (uint)_Dest;
        *(uint*)((uint)a + 4) = (uint)_Dest;
        *(uint*)((uint)a + 8) = (uint)_Al_;
        return a;
    }

    internal static unsafe uint mei(std.ait* unused)
    {
        return 1073741823;
    }

    internal static unsafe std.ait* qzm(std.ahx* a)
    {
        return (std.ait*)a;
    }

    internal static unsafe uint mej(std.ahx* a)
    {
        // Capacity in elements: end minus first, divided by 4. Pointers 40 bytes apart give 10.
        return (*(uint*)((uint)a + 8) - *(uint*)a) >> 2;
    }

    internal static unsafe HWND__** mek(std.ait* unused, uint _Count)
    {
        if (_Count > 1073741823)
        {
            hrl();
        }

        uint a = _Count << 2;
        void* b;
        if (a == 0)
        {
            b = null;
        }
        else if (a >= 4096)
        {
            b = hrm(a);
        }
        else
        {
            b = @new(a);
        }

        return (HWND__**)b;
    }

    internal static unsafe HWND__*** mel(HWND__*** _Arg)
    {
        return _Arg;
    }

    internal static unsafe HWND__** mem(sbyte* _First_ch, HWND__** _Dest, uint _Byte_count, uint _Object_count)
    {
        memmove(_Dest, _First_ch, _Byte_count);
        return (HWND__**)((uint)_Dest + _Byte_count);
    }

    internal static unsafe HWND__** men(HWND__** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void meo(std.ait* unused, HWND__** _Ptr, HWND__** a)
    {
        *(uint*)_Ptr = *(uint*)a;
    }

    internal static unsafe std.ait* qzn(std.aiu* a)
    {
        return (std.ait*)a;
    }

    internal static unsafe char** mep(ATL.CComBSTR* a)
    {
        return (char**)a;
    }

    internal static unsafe ATL.air* mer(ATL.air* a)
    {
        *(uint*)a = 0;
        return a;
    }

    internal static unsafe ATL.aiy* met(ATL.aiy* a)
    {
        *(uint*)a = 0;
        return a;
    }

    /// <summary>
    /// Clears the variant through VariantClear and returns its HRESULT. mev makes the same call but
    /// discards the result.
    /// </summary>
    internal static unsafe int meu(ATL.CComVariant* a)
    {
        return VariantClear((tagVARIANT*)a);
    }

    internal static unsafe void mev(ATL.CComVariant* a)
    {
        VariantClear((tagVARIANT*)a);
    }

    /// <summary>
    /// Sets up a CComVariant holding an integer. Types 3 and 10 need no preparation. Any other type
    /// first gets type 10 and the code -2147024809 written, and that code is passed to hsd. The
    /// last two writes then store vtSrc at offset 0 and nSrc at offset 8.
    /// </summary>
    internal static unsafe ATL.CComVariant* mew(ATL.CComVariant* a, int nSrc, ushort vtSrc)
    {
        switch (vtSrc)
        {
            case 3:
                break;
            case 10:
                break;
            default:
                *(ushort*)a = 10;
                *(int*)((uint)a + 8) = -2147024809;
                hsd(-2147024809);
                break;
        }

        *(ushort*)a = vtSrc;
        *(int*)((uint)a + 8) = nSrc;
        return a;
    }

    /// <summary>
    /// Forwards to SendMessageW and returns its result unchanged.
    /// </summary>
    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        return SendMessageW(hWnd, Msg, wParam, lParam);
    }

    /// <summary>
    /// Stores the result of lii() 52 bytes into the scanner and returns 1.
    /// </summary>
    internal static unsafe int mfe(CFileScanner* a)
    {
        *(int*)((uint)a + 52) = lii();
        return 1;
    }

    internal static unsafe void delete(void* A_0, void* A_1, df.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, df.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Writes bStatus to byte 19, the byte mft reads back, and returns 0.
    /// </summary>
    internal static unsafe int mfs(CFileSyncData* a, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)((uint)a + 19) = bStatus;
        return 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mft(CFileSyncData* a)
    {
        return *(sbyte*)((uint)a + 19) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool mga(CFileSyncData* a)
    {
        // Reads the flag at byte 18, which is separate from byte 19 used by mfs and mft.
        return *(sbyte*)((uint)a + 18) != 0;
    }

    internal static unsafe void delete(void* A_0, void* A_1, dd.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, dd.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Clears bytes 0 to 3 and byte 13 of the status. All other bytes are left as they were.
    /// </summary>
    internal static unsafe void mgh(CFileVersionsSyncStatus* a)
    {
        *(sbyte*)a = 0;
        *(sbyte*)((uint)a + 2) = 0;
        *(sbyte*)((uint)a + 1) = 0;
        *(sbyte*)((uint)a + 3) = 0;
        *(sbyte*)((uint)a + 13) = 0;
    }

    /// <summary>
    /// Stores bStatus at byte 0. mgj writes the same byte, so both setters change the same flag.
    /// </summary>
    internal static unsafe void mgi(CFileVersionsSyncStatus* a, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)a = bStatus;
    }

    internal static unsafe void mgj(CFileVersionsSyncStatus* a, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)a = bStatus;
    }
}
