/*
 * Helpers that read and write fields at fixed byte offsets inside native structures reached by raw
 * pointers, alongside pointer-vector, string, memory, directory-watch and GDI+ helpers built the
 * same way. The sync-status group works on one shared block: byte 0 is the active flag polled by
 * the wait loops, and bytes 2, 3, 12 and 13 are flags, with a 32-bit count at offset 4. The vector
 * helpers assume a 32-bit layout of three 4-byte pointers (first, last, end of storage) holding
 * 4-byte elements. Allocation, growth, reallocation guards and release work together, and every
 * release path frees through the same large-block header check.
 */
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Writes the stop flag into byte 3 of the status block without touching the other flags.
    /// </summary>
    internal static unsafe void SetStopRequested(CFileVersionsSyncStatus* status, [MarshalAs(UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)((byte*)status + 3) = bStatus;
    }

    /// <summary>
    /// Byte 2 is the flag read by IsInProgress; clearing it also zeroes the count at offset 4,
    /// which is the same field SetTotalFileCount writes.
    /// </summary>
    internal static unsafe void SetInProgress(CFileVersionsSyncStatus* status, [MarshalAs(UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)((byte*)status + 2) = bStatus;
        if (bStatus == false)
            *(int*)((byte*)status + 4) = 0;
    }

    /// <summary>
    /// Blocks the calling thread, with no timeout, for as long as mgn reports true for this block.
    /// </summary>
    internal static unsafe void WaitWhileSyncBusy(CFileVersionsSyncStatus* status)
    {
        // When mgn is already false the method returns at once without sleeping.
        if (mgn(status) == true)
        {
            do
            {
                // Polls every 2 seconds, so a sync that finishes just after a check is seen up to
                // 2 seconds later.
                Thread.Sleep(2000);
            }
            while (mgn(status) == true);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSyncActive(CFileVersionsSyncStatus* status)
    {
        // Byte 0 is the active flag; WaitForSyncIdle polls this same byte.
        return *(byte*)status != 0;
    }

    internal static unsafe void SetUploadInProgress(CFileVersionsSyncStatus* status, [MarshalAs(UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)((byte*)status + 13) = bStatus;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsUploadInProgress(CFileVersionsSyncStatus* status)
    {
        // Any nonzero byte counts as true, not just 1.
        return *((byte*)status + 13) != 0;
    }

    // Returns true when the timeout was reached before the sync became idle
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WaitForSyncIdle(CFileVersionsSyncStatus* status, int nTimeOut)
    {
        // nCount counts one-second sleeps, so nTimeOut is a limit in seconds.
        int nCount = 0;
        while (*(byte*)status != 0)
        {
            // With nTimeOut 3 and a sync that stays active, the method sleeps three times and then
            // returns true on the fourth check.
            if (nCount >= nTimeOut)
                return true;
            Thread.Sleep(1000);
            nCount += 1;
        }
        // This check runs after the flag has gone to zero; with nTimeOut 3, a sync that turns idle
        // right after the third sleep still returns true, and with nTimeOut 0 or less the result
        // is true even when the sync was idle from the start.
        if (nCount >= nTimeOut)
            return true;
        // Reached only when the sync went idle before the count reached nTimeOut.
        return false;
    }

    /// <summary>
    /// Shares offset 4 with the value that SetInProgress(false) resets to zero.
    /// </summary>
    internal static unsafe void SetTotalFileCount(CFileVersionsSyncStatus* status, int nCount)
    {
        *(int*)((byte*)status + 4) = nCount;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInProgress(CFileVersionsSyncStatus* status)
    {
        // Reads byte 2, the flag SetInProgress writes.
        return *((byte*)status + 2) != 0;
    }

    internal static unsafe int GetTotalFileCount(CFileVersionsSyncStatus* status)
    {
        // Returns the value left by SetTotalFileCount, or zero after SetInProgress(false).
        return *(int*)((byte*)status + 4);
    }

    internal static unsafe void SetChangeSetCreationInProgress(CFileVersionsSyncStatus* status, [MarshalAs(UnmanagedType.U1)] bool bStatus)
    {
        *(bool*)((byte*)status + 12) = bStatus;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsChangeSetCreationInProgress(CFileVersionsSyncStatus* status)
    {
        // Byte 12 sits just before the upload flag at byte 13; the two are set and read
        // separately.
        return *((byte*)status + 12) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsFolderStillGrowing(FolderCopyMonitor* folderMonitor, std.act* folderPath, int stabilityChecks, uint intervalMs)
    {
        // Counts consecutive readings that matched the previous reading; any change resets it.
        int stableSizeCheckCount = 0;
        // Initial size calculation
        ulong previousSize = mhe(folderMonitor, folderPath);

        // When stabilityChecks is zero or negative the folder is reported as not growing after
        // just the first measurement.
        if (0 < stabilityChecks)
        {
            do
            {
                // With stabilityChecks 3 and intervalMs 500, the method needs three equal readings
                // in a row and so takes at least 1.5 seconds before returning false.
                Thread.Sleep((int)intervalMs);
                ulong currentSize = mhe(folderMonitor, folderPath);

                // If the size has increased, the copy is still running
                if (currentSize > previousSize)
                {
                    // A single increase is enough to return at once, no matter how many stable
                    // readings came before.
                    return true;
                }

                // If the size remains the same, increment the stable check counter
                if (currentSize == previousSize)
                {
                    stableSizeCheckCount++;
                }
                else
                {
                    // A smaller size counts as a change: the stable run starts over rather than
                    // reporting growth.
                    stableSizeCheckCount = 0;
                }

                // Each reading is compared only with the one just before it, so a slow steady
                // growth is still detected.
                previousSize = currentSize;
            }
            while (stableSizeCheckCount < stabilityChecks);
        }

        // The size remained constant for the required number of checks
        return false;
    }

    internal static unsafe void PopBackChar(std.act* str)
    {
        // The length lives at offset 16 and must be at least 1; the new length is also the index
        // of the old last character.
        uint newSize = (uint)(*(int*)((byte*)str + 16) - 1);
        *(int*)((byte*)str + 16) = (int)newSize;
        char* buffer = (char*)str;
        // A capacity field above 7 means the characters are in a separate buffer whose address is
        // in the first 4 bytes; otherwise they are stored inline from offset 0.
        if ((uint)(*(int*)((byte*)str + 20)) > 7u)
            buffer = (char*)(*(int*)str);
        // Writing the terminator at the new length keeps the string null-terminated after the
        // shortened length.
        buffer[newSize] = '\0';
    }

    internal static unsafe std.act* AppendString(std.act* str, char* text)
    {
        // Scans to the terminating null so kss receives the text length in characters, not
        // including the terminator.
        char* end = text;
        while (*end != '\0')
            end++;
        return kss(str, text, (uint)(end - text));
    }

    internal static unsafe std.act* ForwardString(std.act* _Arg)
    {
        return _Arg;
    }

    internal static unsafe char* CharAt(std.act* str, uint _Off)
    {
        char* buffer = (char*)str;
        // Uses the same capacity rule as PopBackChar to choose between the inline and the separate
        // buffer; _Off is not checked against the length.
        if ((uint)(*(int*)((byte*)str + 20)) > 7u)
            buffer = (char*)(*(int*)str);
        return buffer + _Off;
    }

    /// <summary>
    /// Same fill as FillChars, but with the character before the count; returns the start pointer,
    /// and a count of zero writes nothing.
    /// </summary>
    internal static unsafe char* wmemset(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
    {
        char* dest = _S;
        while (0u < _N)
        {
            *dest = _C;
            dest++;
            _N = _N - 1u;
        }
        return _S;
    }

    /// <summary>
    /// Writes _Count copies of _Ch from _First onward and returns _First unchanged.
    /// </summary>
    internal static unsafe char* FillChars(char* _First, uint _Count, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        char* dest = _First;
        uint remaining = _Count;
        while (0u < remaining)
        {
            *dest = _Ch;
            dest++;
            remaining = remaining - 1u;
        }
        return _First;
    }

    internal static unsafe int ReleaseExcludeItem(CGenericExcludeSet* excludeSet, ATL.it* strItem)
    {
        // Only the item is passed to qmj; the set pointer is unused and the result is always 0.
        qmj(strItem);
        return 0;
    }

    internal static unsafe int ClearExcludeSet(CGenericExcludeSet* excludeSet)
    {
        // Calls qmn with 0 and -1 on two arrays in the set, first the one at offset 20 and then
        // the one at offset 0.
        qmn((CStringArray*)((byte*)excludeSet + 20), 0, -1);
        qmn((CStringArray*)excludeSet, 0, -1);
        return 0;
    }

    /// <summary>
    /// Placement-form delete: nothing to free, since placement new did not allocate.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, am.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Placement new: returns the given address so the object is built in storage the caller
    /// already owns.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, am.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe int AddToStringArray(CStringArray* array, char* newElement)
    {
        // The int at offset 8 of the array is used as the index passed to qmm and is also the
        // value returned.
        int index = *(int*)((byte*)array + 8);
        qmm(array, index, newElement);
        return index;
    }

    /// <summary>
    /// Stores the address of the caller's flag, not its value, so the client sees later changes to
    /// that flag.
    /// </summary>
    internal static unsafe void SetMessageUpdater(COLWAHttpClient* client, bool* bMsgUpdator)
    {
        *(int*)client = (int)bMsgUpdator;
    }

    internal static unsafe void SetDataQueue(COLWAHttpClient* client, COLWADataQueue** pQueue)
    {
        // A null queue leaves the pointer already held at offset 52 unchanged.
        uint queue = (uint)(*(int*)pQueue);
        if (queue != 0u)
        {
            *(int*)((byte*)client + 52) = (int)queue;
        }
    }

    internal static unsafe ATL.it** VectorAt(std.aje* vec, uint _Pos)
    {
        // No bounds check: _Pos is scaled by the 4-byte element size and added to the first
        // pointer.
        return (ATL.it**)(*(int*)vec + (int)(_Pos * 4u));
    }

    internal static unsafe uint VectorSize(std.aje* vec)
    {
        // Element count is the byte distance from first to last divided by 4; e.g. 12 bytes give
        // 3.
        return (uint)((*(int*)((byte*)vec + 4) - *(int*)vec) >> 2);
    }

    internal static unsafe std.ajd* VectorBegin(std.aje* vec, std.ajd* it)
    {
        *(int*)it = *(int*)vec;
        // The iterator is just a copy of the first pointer.
        return it;
    }

    internal static unsafe void VectorClear(std.aje* vec)
    {
        uint first = (uint)(*(int*)vec);
        // Clearing moves only the last pointer back to first; storage and capacity stay, and no
        // per-element cleanup runs for these pointer elements.
        if ((int)first != *(int*)((byte*)vec + 4))
        {
            *(int*)((byte*)vec + 4) = (int)first;
        }
    }

    internal static unsafe void VectorPushBack(std.aje* vec, ATL.it** _Val)
    {
        miw(vec, _Val);
    }

    internal static unsafe void VectorDestroy(std.aje* vec)
    {
        // Frees the storage and leaves the vector empty through VectorTidy.
        VectorTidy(vec);
    }

    /// <summary>
    /// All three pointers start null, which the release paths treat as having no storage.
    /// </summary>
    internal static unsafe std.aje* VectorConstruct(std.aje* vec)
    {
        *(int*)vec = 0;
        *(int*)((byte*)vec + 4) = 0;
        *(int*)((byte*)vec + 8) = 0;
        return vec;
    }

    internal static unsafe std.jx* AssignAnsiText(std.jx* str, sbyte* _Ptr)
    {
        // Counts bytes up to the terminating zero and hands ibn the pointer and that length.
        sbyte* end = _Ptr;
        while (*end != 0)
            end++;
        return ibn(str, _Ptr, (uint)(end - _Ptr));
    }

    internal static unsafe std.ajd* InitIterator(std.ajd* it, ATL.it** A_0, std._Container_base0* A_1)
    {
        *(int*)it = (int)A_0;
        return it;
    }

    internal static unsafe std.ajf* ForwardVectorValue(std.ajf* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Elements are plain pointers, so there is nothing to destroy.
    /// </summary>
    internal static unsafe void DestroyRange(ATL.it** _First, ATL.it** _Last, std.ajg* _Al)
    {
    }

    internal static unsafe ATL.it** MoveRange(ATL.it** _First, ATL.it** _Last, ATL.it** _Dest)
    {
        // Moving raw pointers is the same as copying their bytes.
        return CopyRange(_First, _Last, _Dest);
    }

    internal static unsafe ATL.it** UnfancyPointer(ATL.it** _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void DestroyElement(std.ajg* __unnamed000, ATL.it** _Ptr)
    {
    }

    /// <summary>
    /// Sets the three pointers of the vector value to null, as VectorConstruct does.
    /// </summary>
    internal static unsafe std.aji* ConstructVectorValue(std.aji* value, std._Zero_then_variadic_args_t A_0)
    {
        *(int*)value = 0;
        *(int*)((byte*)value + 4) = 0;
        *(int*)((byte*)value + 8) = 0;
        return value;
    }

    internal static unsafe std.ajc* InitConstIterator(std.ajc* it, ATL.it** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)it = (int)_Parg;
        return it;
    }

    internal static unsafe std.ajd* AdvanceIterator(std.ajd* it, int _Off)
    {
        *(int*)it = *(int*)it + (_Off << 2);
        return it;
    }

    internal static unsafe std.ajg* GetAllocator(std.aje* vec)
    {
        // The vector and its allocator share one address, so the vector pointer is reinterpreted
        // as the allocator.
        return (std.ajg*)vec;
    }

    internal static unsafe void DestroyElements(std.aje* vec, ATL.it** A_0, ATL.it** A_1)
    {
    }

    internal static unsafe void VectorTidy(std.aje* vec)
    {
        // A null first pointer means no storage was ever allocated, and the method then does
        // nothing.
        uint first = (uint)(*(int*)vec);
        if (first != 0u)
        {
            // Byte size comes from capacity (end minus first), rounded down to whole elements,
            // because delete must receive the full allocated size.
            uint size = (uint)(((int)((uint)(*(int*)((byte*)vec + 8)) - first) >> 2) << 2);
            void* block = (void*)first;
            // Blocks of 4096 bytes or more keep, in the 4 bytes before the returned address, the
            // address of the underlying allocation, and delete receives 35 more bytes.
            if (size >= 4096u)
            {
                size = size + 35u;
                uint realBlock = (uint)(*(int*)((byte*)block - 4));
                // The stored address must lie 4 to 35 bytes before the block; any other value
                // means the header is damaged, and _invoke_watson ends the process instead of
                // freeing a wrong address.
                if ((uint)block - realBlock - 4u <= 31u)
                {
                    block = (void*)realBlock;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
            *(int*)vec = 0;
            *(int*)((byte*)vec + 4) = 0;
            *(int*)((byte*)vec + 8) = 0;
        }
    }

    /// <summary>
    /// Behaves exactly like AssignAnsiText.
    /// </summary>
    internal static unsafe std.jx* AssignAnsiTextCopy(std.jx* str, sbyte* _Ptr)
    {
        sbyte* end = _Ptr;
        while (*end != 0)
            end++;
        return ibn(str, _Ptr, (uint)(end - _Ptr));
    }

    internal static unsafe ATL.it** CopyRange(ATL.it** _First, ATL.it** _Last, ATL.it** _Dest)
    {
        // The byte distance is passed on along with the element count, which is that distance
        // divided by 4.
        int byteCount = (int)((byte*)_Last - (byte*)_First);
        return CopyBytes((sbyte*)_First, _Dest, (uint)byteCount, (uint)(byteCount >> 2));
    }

    internal static unsafe ATL.it** UnwrapIterator(ATL.it*** _Val)
    {
        return (ATL.it**)(*(int*)_Val);
    }

    internal static unsafe ATL.it** ForwardPointer(ATL.it** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ATL.it** MovePointer(ATL.it** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ajg* GetValueAllocator(std.aji* value)
    {
        return (std.ajg*)value;
    }

    internal static unsafe std.ajc* AdvanceConstIterator(std.ajc* it, int _Off)
    {
        *(int*)it = *(int*)it + (_Off << 2);
        return it;
    }

    internal static unsafe std.ajf* ResetVectorValue(std.ajf* value)
    {
        *(int*)value = 0;
        *(int*)((byte*)value + 4) = 0;
        *(int*)((byte*)value + 8) = 0;
        return value;
    }

    internal static unsafe void Deallocate(std.ajg* allocator, ATL.it** _Ptr, uint _Count)
    {
        uint size = _Count << 2;
        void* block = (void*)_Ptr;
        if (size >= 4096u)
        {
            size = size + 35u;
            uint realBlock = (uint)(*(int*)((byte*)_Ptr - 4));
            if ((uint)_Ptr - realBlock - 4u <= 31u)
            {
                block = (void*)realBlock;
            }
            else
            {
                _invoke_watson(null, null, null, 0u, 0u);
            }
        }
        delete(block, size);
    }

    internal static unsafe std.ajg* ForwardAllocator(std.ajg* allocator)
    {
        return allocator;
    }

    internal static unsafe ATL.it*** ForwardPointerRef(ATL.it*** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ATL.it** CopyBytes(sbyte* _First_ch, ATL.it** _Dest, uint _Byte_count, uint _Object_count)
    {
        // memmove copes with overlapping ranges, so a range can be shifted inside the same buffer.
        memmove((void*)_Dest, (void*)_First_ch, _Byte_count);
        // Returns the address just past the last copied element, where the next write goes.
        return (ATL.it**)((byte*)_Dest + _Byte_count);
    }

    internal static unsafe void AssignPointer(ATL.it** _Obj, ATL.it** value)
    {
        *(int*)_Obj = *(int*)value;
    }

    internal static unsafe ATL.it** AllocateByRef(std.ajg* _Al, uint* _Count)
    {
        uint count = *_Count;
        // 1073741823 is the largest count whose byte size, count times 4, still fits in 32 bits;
        // larger counts reach hrl before the multiplication.
        if (count > 1073741823u)
        {
            hrl();
        }
        uint size = count << 2;
        void* block;
        // A zero count returns null without allocating, which matches the null checks in the
        // release paths.
        if (size == 0u)
        {
            block = null;
        }
        else if (size >= 4096u)
        {
            block = hrm(size);
        }
        else
        {
            block = @new(size);
        }
        return (ATL.it**)block;
    }

    internal static unsafe void ConstructPointer(std.ajg* __unnamed000, ATL.it** _Ptr, ATL.it** value)
    {
        *(int*)_Ptr = *(int*)value;
    }

    internal static unsafe ATL.it** UninitializedMove(ATL.it** _First, ATL.it** _Last, ATL.it** _Dest, std.ajg* _Al)
    {
        CopyRange(_First, _Last, _Dest);
        // Returns _Dest plus the copied element count times 4, the first unused slot.
        return (ATL.it**)((byte*)_Dest + (((byte*)_Last - (byte*)_First) >> 2) * 4);
    }

    internal static unsafe ATL.it** DereferenceIterator(ATL.it*** _It)
    {
        return (ATL.it**)(*(int*)_It);
    }

    internal static unsafe void VerifyOffset(std.ajc* it, int _Off)
    {
    }

    /// <summary>
    /// The guard holds a newly allocated block at offset 4 and its element capacity at offset 8; a
    /// nonzero block is freed here.
    /// </summary>
    internal static unsafe void ReleaseReallocationGuard(std.aje._Reallocation_guard* guard)
    {
        uint newBlock = (uint)(*(int*)((byte*)guard + 4));
        if (newBlock != 0u)
        {
            // Capacity times 4 gives the byte size, so the same large-block rule as VectorTidy
            // applies.
            uint size = (uint)(*(int*)((byte*)guard + 8) << 2);
            void* block = (void*)newBlock;
            if (size >= 4096u)
            {
                size = size + 35u;
                uint realBlock = (uint)(*(int*)((byte*)block - 4));
                if ((uint)block - realBlock - 4u <= 31u)
                {
                    block = (void*)realBlock;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }
    }

    /// <summary>
    /// Frees the old storage first, then installs the new block with last and end placed by element
    /// counts.
    /// </summary>
    internal static unsafe void ChangeArray(std.aje* vec, ATL.it** _Newvec, uint _Newsize, uint _Newcapacity)
    {
        uint first = (uint)(*(int*)vec);
        if (first != 0u)
        {
            // The old block is freed using its own capacity, not the new one.
            uint size = (uint)(((int)((uint)(*(int*)((byte*)vec + 8)) - first) >> 2) << 2);
            void* block = (void*)first;
            if (size >= 4096u)
            {
                size = size + 35u;
                uint realBlock = (uint)(*(int*)((byte*)block - 4));
                if ((uint)block - realBlock - 4u <= 31u)
                {
                    block = (void*)realBlock;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }
        *(int*)vec = (int)_Newvec;
        *(int*)((byte*)vec + 4) = (int)_Newvec + (int)_Newsize * 4;
        *(int*)((byte*)vec + 8) = (int)_Newvec + (int)_Newcapacity * 4;
    }

    internal static unsafe uint CalculateGrowth(std.aje* vec, uint _Newsize)
    {
        // Current capacity in elements, from the end and first pointers.
        uint capacity = (uint)((*(int*)((byte*)vec + 8) - *(int*)vec) >> 2);
        uint half = capacity >> 1;
        // If growing by half would pass 1073741823 elements, that maximum is returned instead of
        // letting the sum overflow.
        if (capacity > 1073741823u - half)
        {
            return 1073741823u;
        }
        // Grows by half: capacity 10 gives 15, so a request for 12 gets 15 while a request for 20
        // gets 20.
        uint geometric = half + capacity;
        if (geometric >= _Newsize)
        {
            return geometric;
        }
        return _Newsize;
    }

    internal static unsafe uint VectorMaxSize(std.aje* vec)
    {
        return 1073741823u;
    }

    internal static unsafe ATL.it** AddressOfPointer(ATL.it** _Val)
    {
        return _Val;
    }

    internal static unsafe ATL.it** ReleaseGuard(std.ajj* guard)
    {
        // Moves the guard's start up to the last constructed position so that nothing is
        // considered pending any more, and returns that position.
        int last = *(int*)((byte*)guard + 4);
        *(int*)guard = last;
        return (ATL.it**)last;
    }

    internal static unsafe void DestroyGuard(std.ajj* guard)
    {
    }

    internal static unsafe std.ajj* InitGuard(std.ajj* guard, ATL.it** _Dest, std.ajg* _Al_)
    {
        *(int*)guard = (int)_Dest;
        *(int*)((byte*)guard + 4) = (int)_Dest;
        *(int*)((byte*)guard + 8) = (int)_Al_;
        return guard;
    }

    internal static unsafe uint AllocatorMaxSize(std.ajg* A_0)
    {
        return 1073741823u;
    }

    internal static unsafe std.ajg* GetAllocatorConst(std.aje* vec)
    {
        return (std.ajg*)vec;
    }

    internal static unsafe uint VectorCapacity(std.aje* vec)
    {
        // Capacity in elements, the same formula CalculateGrowth uses.
        return (uint)((*(int*)((byte*)vec + 8) - *(int*)vec) >> 2);
    }

    internal static unsafe ATL.it** Allocate(std.ajg* allocator, uint _Count)
    {
        // Same limit and size rules as AllocateByRef, but the count is passed by value.
        if (_Count > 1073741823u)
        {
            hrl();
        }
        uint size = _Count << 2;
        void* block;
        if (size == 0u)
        {
            block = null;
        }
        else if (size >= 4096u)
        {
            block = hrm(size);
        }
        else
        {
            block = @new(size);
        }
        return (ATL.it**)block;
    }

    internal static unsafe void ConstructPointerCopy(std.ajg* __unnamed000, ATL.it** _Ptr, ATL.it** value)
    {
        *(int*)_Ptr = *(int*)value;
    }

    internal static unsafe std.ajg* GetValueAllocatorConst(std.aji* value)
    {
        return (std.ajg*)value;
    }

    internal static unsafe void delete(void* A_0, void* A_1, cz.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, cz.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe char* wcsrchr(char* _String, [MarshalAs(UnmanagedType.U2)] char _C)
    {
        // Passes the string and character to qzr and returns its result unchanged.
        return qzr(_String, _C);
    }

    internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
    {
        // Forwards every argument unchanged to the wide-character Windows FormatMessageW.
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    internal static unsafe uint RequestDirWatchStop(CIBDirWatchInfo* watchInfo, void* hCompPort)
    {
        *(int*)((byte*)watchInfo + 4164) = 1;
        // The watch record itself is posted as the completion key, with the overlapped structure
        // at offset 4128 and a transfer count of 4.
        PostQueuedCompletionStatus(hCompPort, 4u, watchInfo, (_OVERLAPPED*)((byte*)watchInfo + 4128));
        // Waits in 10-second slices until the event handle at offset 4156 is signalled; with no
        // signal the loop never ends.
        while (WaitForSingleObject(*(int*)((byte*)watchInfo + 4156), 10000u) != 0u)
        {
        }
        // Resets the event so the next stop or refresh request is not satisfied by the signal just
        // consumed.
        ResetEvent(*(int*)((byte*)watchInfo + 4156));
        return GetLastError();
    }

    internal static unsafe int CloseDirWatchHandle(CIBDirWatchInfo* watchInfo)
    {
        int result = 1;
        uint handle = (uint)(*(int*)((byte*)watchInfo + 8));
        // The all-ones value is the invalid-handle marker, so an unopened or already closed handle
        // is skipped and 1 is returned.
        if (handle != uint.MaxValue)
        {
            // Writing -1 after closing makes a second call a no-op that returns 1 instead of
            // closing the same handle twice.
            result = CloseHandle(handle);
            *(int*)((byte*)watchInfo + 8) = -1;
        }
        return result;
    }

    internal static unsafe void SetWatchDirectory(CIBDirWatchInfo* watchInfo, ATL.it* strDirectoryName)
    {
    }

    internal static unsafe int RequestDirWatchRefresh(CIBDirWatchInfo* watchInfo, void* hCompPort)
    {
        *(int*)((byte*)watchInfo + 4164) = 2;
        return PostQueuedCompletionStatus(hCompPort, 4u, watchInfo, (_OVERLAPPED*)((byte*)watchInfo + 4128));
    }

    internal static unsafe int RefreshDirWatch(CIBDirWatchInfo* watchInfo, void* hCompPort)
    {
        // mks runs only when the post succeeded; otherwise the result is 0.
        if (RequestDirWatchRefresh(watchInfo, hCompPort) != 0)
        {
            return mks(watchInfo);
        }
        return 0;
    }

    internal static unsafe int DispatchMessage(tagMSG* lpMsg)
    {
        return DispatchMessageW(lpMsg);
    }

    internal static unsafe void SetRecordCount(CIDrDB* db, int Count)
    {
        *(int*)((byte*)db + 24) = Count;
    }

    internal static unsafe long GetFileSize(CIDrFileInfo* fileInfo)
    {
        // The file size is a 64-bit value at offset 16 of the record.
        return *(long*)((byte*)fileInfo + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasFileFlag(CIDrFileInfo* fileInfo)
    {
        // Any nonzero byte at offset 12 reads as true.
        return *((byte*)fileInfo + 12) != 0;
    }

    internal static unsafe void delete(void* A_0, void* A_1, bq.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, bq.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe CIDrFileSync* ConstructFileSync(CIDrFileSync* fileSync)
    {
        // Calls mfh on the object viewed as its CFileSyncData part, then returns the same pointer.
        mfh((CFileSyncData*)fileSync);
        return fileSync;
    }

    internal static unsafe void DestroyFileSync(CIDrFileSync* fileSync)
    {
        mfi((CFileSyncData*)fileSync);
    }

    internal static unsafe void delete(void* A_0, void* A_1, bp.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, bp.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemIteratorNotEqual(std.ajn* it, std.ajn* _Right)
    {
        // Iterators are compared by the element address they hold.
        return *(int*)it != *(int*)_Right;
    }

    internal static unsafe ATL.it* DereferenceItemIterator(std.ajn* it)
    {
        return (ATL.it*)(*(int*)it);
    }

    internal static unsafe std.ajn* ResetItemIterator(std.ajn* it)
    {
        *(int*)it = 0;
        return it;
    }

    internal static unsafe std.ajo* ItemVectorEnd(std.pd* vec, std.ajo* it)
    {
        *(int*)it = *(int*)((byte*)vec + 4);
        return it;
    }

    internal static unsafe std.ajo* ItemVectorBegin(std.pd* vec, std.ajo* it)
    {
        *(int*)it = *(int*)vec;
        return it;
    }

    internal static unsafe void ItemVectorPushBack(std.pd* vec, ATL.it* _Val)
    {
        ItemVectorEmplaceBack(vec, _Val);
    }

    internal static unsafe std.ajo* InitItemConstIterator(std.ajo* it, ATL.it* A_0, std._Container_base0* A_1)
    {
        *(int*)it = (int)A_0;
        return it;
    }

    internal static unsafe ATL.it* GetIteratorItem(std.ajo* _It)
    {
        return (ATL.it*)(*(int*)_It);
    }

    internal static unsafe std.pr* ForwardValue(std.pr* _Val)
    {
        return _Val;
    }

    internal static unsafe ATL.it* CopyItems(ATL.it* _First, ATL.it* _Last, ATL.it* _Dest)
    {
        while (_First != _Last)
        {
            // qmk is called for each 4-byte slot, so this loop is element by element rather than a
            // raw memory copy like CopyRange.
            qmk(_Dest, _First);
            _Dest = (ATL.it*)((byte*)_Dest + 4);
            _First = (ATL.it*)((byte*)_First + 4);
        }
        return _Dest;
    }

    internal static unsafe ATL.it* ItemVectorEmplaceBack(std.pd* vec, ATL.it* value)
    {
        int* lastField = (int*)((byte*)vec + 4);
        uint last = (uint)(*lastField);
        // When last and end differ there is room for one more element in place.
        if ((int)last != *(int*)((byte*)vec + 8))
        {
            // qme builds the new element in the free slot at last, after which last moves forward
            // by one 4-byte element.
            qme((ATL.it*)(*lastField), value);
            int result = *lastField;
            *lastField = result + 4;
            return (ATL.it*)result;
        }
        // With no room left, mnw is called with the end position and the value.
        return mnw(vec, (ATL.it*)last, value);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemIteratorEqual(std.ajn* it, std.ajn* _Right)
    {
        return *(int*)it == *(int*)_Right;
    }

    internal static unsafe std.ajn* IncrementItemIterator(std.ajn* it)
    {
        *(int*)it = *(int*)it + 4;
        return it;
    }

    internal static unsafe std.ajn* InitItemIterator(std.ajn* it, ATL.it* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)it = (int)_Parg;
        return it;
    }

    internal static unsafe void DestroyItemRange(std.pd* vec, ATL.it* A_0, ATL.it* A_1)
    {
    }

    internal static unsafe void VerifyItemRange(std.ajo* _First, std.ajo* _Last)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemsEqual(std.iv* comparer, ATL.it* _Left, ATL.it* _Right)
    {
        // qna compares the left item with qmu applied to the right item; a result of zero means
        // equal.
        return qna(_Left, qmu((ATL.jz*)_Right)) == 0;
    }

    internal static unsafe void SetIteratorFromPointer(std.ajo* _It, ATL.it** _UIt)
    {
        *(int*)_It = *(int*)_UIt;
    }

    internal static unsafe void SeekIterator(std.ajo* _It, ATL.it** _UIt)
    {
        *(int*)_It = *(int*)_UIt;
    }

    internal static unsafe ATL.it* ItemVectorEmplaceBackWithCapacity(std.pd* vec, ATL.it* value)
    {
        // No capacity check is made, so the caller must already know the vector has room at last.
        qme((ATL.it*)(*(int*)((byte*)vec + 4)), value);
        int last = *(int*)((byte*)vec + 4);
        *(int*)((byte*)vec + 4) = last + 4;
        return (ATL.it*)last;
    }

    internal static unsafe void VerifyCompatible(std.ajn* it, std.ajn* _Right)
    {
    }

    internal static unsafe ATL.it* UnwrapIteratorItem(std.ajo* it)
    {
        return (ATL.it*)(*(int*)it);
    }

    internal static unsafe ATL.it** UnwrapPointer(ATL.it** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ATL.it* UnwrapItemPointer(ATL.it** _It)
    {
        return (ATL.it*)(*(int*)_It);
    }

    internal static unsafe ATL.it* DereferenceItemPointer(ATL.it** _It)
    {
        return (ATL.it*)(*(int*)_It);
    }

    internal static unsafe void SetItemIteratorPointer(std.ajn* it, ATL.it* _It)
    {
        *(int*)it = (int)_It;
    }

    internal static unsafe void ReleaseItemReallocationGuard(std.pd._Reallocation_guard* guard)
    {
        // A zero block at offset 4 means there is nothing to release.
        if (*(int*)((byte*)guard + 4) != 0)
        {
            // The items between offsets 12 and 16 are each passed to qmj before the block is
            // freed, unlike the pointer-vector guard, which only frees.
            ATL.it* last = (ATL.it*)(*(int*)((byte*)guard + 16));
            ATL.it* item = (ATL.it*)(*(int*)((byte*)guard + 12));
            while (item != last)
            {
                qmj(item);
                item = (ATL.it*)((byte*)item + 4);
            }
            // Block size comes from the element capacity at offset 8 times 4.
            uint size = (uint)(*(int*)((byte*)guard + 8) << 2);
            void* block = (void*)(*(int*)((byte*)guard + 4));
            if (size >= 4096u)
            {
                size = size + 35u;
                uint realBlock = (uint)(*(int*)((byte*)block - 4));
                if ((uint)block - realBlock - 4u <= 31u)
                {
                    block = (void*)realBlock;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }
    }

    internal static unsafe void ChangeItemArray(std.pd* vec, ATL.it* _Newvec, uint _Newsize, uint _Newcapacity)
    {
        uint first = (uint)(*(int*)vec);
        if (first != 0u)
        {
            // Every element from first to last is passed to qmj before the old block is freed.
            ATL.it* last = (ATL.it*)(*(int*)((byte*)vec + 4));
            ATL.it* item = (ATL.it*)first;
            while (item != last)
            {
                qmj(item);
                item = (ATL.it*)((byte*)item + 4);
            }
            uint begin = (uint)(*(int*)vec);
            // The old block is freed with its own capacity size, using the same header rule as
            // VectorTidy.
            uint size = (uint)(((int)((uint)(*(int*)((byte*)vec + 8)) - begin) >> 2) << 2);
            void* block = (void*)begin;
            if (size >= 4096u)
            {
                size = size + 35u;
                uint realBlock = (uint)(*(int*)((byte*)block - 4));
                if ((uint)block - realBlock - 4u <= 31u)
                {
                    block = (void*)realBlock;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }
        *(int*)vec = (int)_Newvec;
        *(int*)((byte*)vec + 4) = (int)_Newvec + (int)_Newsize * 4;
        *(int*)((byte*)vec + 8) = (int)_Newvec + (int)_Newcapacity * 4;
    }

    internal static unsafe uint CalculateItemGrowth(std.pd* vec, uint _Newsize)
    {
        uint capacity = (uint)((*(int*)((byte*)vec + 8) - *(int*)vec) >> 2);
        uint half = capacity >> 1;
        // Same growth rule as CalculateGrowth: half again the capacity, capped at 1073741823
        // elements, or the requested size when that is larger.
        if (capacity > 1073741823u - half)
        {
            return 1073741823u;
        }
        uint geometric = half + capacity;
        if (geometric >= _Newsize)
        {
            return geometric;
        }
        return _Newsize;
    }

    internal static unsafe void EmplaceBackItem(std.zz* vec, ATL.it* value)
    {
        // Like ItemVectorEmplaceBackWithCapacity, this assumes free room at last and does not
        // check capacity.
        qme((ATL.it*)(*(int*)((byte*)vec + 4)), value);
        *(int*)((byte*)vec + 4) = *(int*)((byte*)vec + 4) + 4;
    }

    internal static unsafe void PushBackItem(std.zz* vec, ATL.it* value)
    {
        qme((ATL.it*)(*(int*)((byte*)vec + 4)), value);
        *(int*)((byte*)vec + 4) = *(int*)((byte*)vec + 4) + 4;
    }

    internal static unsafe ATL.it* UnfancyItem(ATL.it* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe uint ItemVectorCapacity(std.pd* vec)
    {
        return (uint)((*(int*)((byte*)vec + 8) - *(int*)vec) >> 2);
    }

    internal static unsafe void ConstructItem(std.pi* __unnamed000, ATL.it* _Ptr, ATL.it* value)
    {
        qme(_Ptr, value);
    }

    internal static unsafe void ConstructItemCopy(std.pi* __unnamed000, ATL.it* _Ptr, ATL.it* value)
    {
        qme(_Ptr, value);
    }

    internal static unsafe void delete(void* A_0, void* A_1, fj.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, fj.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void GdiFree(void* in_pVoid)
    {
        // Forwards to GdipFree; GdiFreeArray below does the same for arrays.
        GdipFree(in_pVoid);
    }

    internal static unsafe void* GdiAlloc(uint in_size)
    {
        // Memory from GdipAlloc must be returned with GdiFree or GdiFreeArray.
        return GdipAlloc(in_size);
    }

    internal static unsafe void GdiFreeArray(void* in_pVoid)
    {
        GdipFree(in_pVoid);
    }

    // Opaque colour from red, green and blue
    internal static unsafe Gdiplus.Color* MakeColor(Gdiplus.Color* color, byte r, byte g, byte b)
    {
        *(int*)color = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
        // Alpha is fixed at 0xFF; e.g. r 0x12, g 0x34, b 0x56 store 0xFF123456.
        return color;
    }

    internal static unsafe uint GetColorValue(Gdiplus.Color* color)
    {
        return (uint)(*(int*)color);
    }

    internal static uint MakeArgb(byte a, byte r, byte g, byte b)
    {
        // Packs alpha into the top byte down to blue in the lowest; e.g. a 0x80, r 0x11, g 0x22, b
        // 0x33 give 0x80112233.
        return (((uint)a << 8 | r) << 8 | g) << 8 | b;
    }

    internal static unsafe Gdiplus.Status SetImageStatus(Gdiplus.Image* image, Gdiplus.Status status)
    {
        // Only failures are stored at offset 8, so an Ok result leaves an earlier error in place.
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)image + 8) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }

    internal static unsafe void DeleteGraphics(Gdiplus.Graphics* graphics)
    {
        // The native graphics handle is the first 4 bytes of the wrapper.
        GdipDeleteGraphics(*(int*)graphics);
    }

    internal static unsafe Gdiplus.Status SetInterpolationMode(Gdiplus.Graphics* graphics, Gdiplus.InterpolationMode interpolationMode)
    {
        // The mode is set on the native handle; a failure is also kept at offset 4 as the last
        // status, while success leaves that field unchanged.
        Gdiplus.Status status = GdipSetInterpolationMode(*(int*)graphics, interpolationMode);
        if (status != Gdiplus.Status.Ok)
        {
            *(int*)((byte*)graphics + 4) = (int)status;
            return status;
        }
        return Gdiplus.Status.Ok;
    }
}
