/*
 * Low-level helpers behind the backup controller allocate and free raw buffers, wrap Win32
 * critical sections and error codes, and read or write fields of MFC and backup objects at fixed
 * byte offsets. AllocateManuallyVectorAligned over-allocates requests of 4096 bytes or more,
 * aligns them to 32 bytes and stores the raw block address just below the returned pointer. Each
 * deallocation helper recovers that address when given the same byte count, so a buffer must be
 * freed with the size it was allocated with. Shared pointers here are pairs of 4-byte words
 * (object, counter), and the folder vector holds such 8-byte pairs between begin, end and capacity
 * words, so clearing, destroying and moving all step by 8. The matcher helpers keep only the
 * address of a name and pass it to iau together with offset 4 of each folder.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Hands both pointers to hqb and returns the first, so the call can be chained like an
	/// assignment result.
	/// </summary>
	[SpecialName]
	internal unsafe static CNotification* CopyNotification(CNotification* notification, CNotification* other)
	{
		hqb((std.jx*)notification, (std.jx*)other);
		return notification;
	}

	/// <summary>
	/// Nothing is released here because the matching placement new below allocates nothing and just
	/// returns _Where.
	/// </summary>
	internal unsafe static void delete(void* A_0, void* A_1, dl.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void* @new(uint __unnamed000, void* _Where, dl.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Forwards to the one-argument delete, so no size reaches the deallocator.
	/// </summary>
	internal unsafe static void ObjectOperatorDelete(void* pointer)
	{
		delete(pointer);
	}

	/// <summary>
	/// These three CObject hooks have empty bodies, so calling them has no effect on obj, archive
	/// or context.
	/// </summary>
	internal unsafe static void ObjectSerialize(CObject* obj, CArchive* archive)
	{
	}

	internal unsafe static void ObjectAssertValid(CObject* obj)
	{
	}

	internal unsafe static void ObjectDump(CObject* obj, CDumpContext* context)
	{
	}

	/// <summary>
	/// The Win32 critical section sits 8 bytes into the CCriticalSection object, so each wrapper
	/// here offsets the pointer by 8; this call blocks until the section is entered and then
	/// reports 1.
	/// </summary>
	internal unsafe static int CriticalSectionLock(CCriticalSection* section)
	{
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)(unchecked((nint)section + 8L)));
		return 1;
	}

	/// <summary>
	/// dwTimeout is not read; this overload enters the section exactly like the one above and also
	/// returns 1.
	/// </summary>
	internal unsafe static int CriticalSectionLock(CCriticalSection* section, uint dwTimeout)
	{
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)(unchecked((nint)section + 8L)));
		return 1;
	}

	/// <summary>
	/// Touches neither syncObject nor previousCount and reports 1 for any input.
	/// </summary>
	internal unsafe static int SyncObjectUnlock(CSyncObject* syncObject, int count, int* previousCount)
	{
		return 1;
	}

	/// <summary>
	/// Pairs with a prior CriticalSectionLock on the same object and leaves through the same +8
	/// offset.
	/// </summary>
	internal unsafe static int CriticalSectionUnlock(CCriticalSection* section)
	{
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)(unchecked((nint)section + 8L)));
		return 1;
	}

	/// <summary>
	/// Values that are zero or negative as int pass through unchanged; positive codes keep their
	/// low 16 bits and gain 0x80070000, e.g. 5 becomes 0x80070005.
	/// </summary>
	internal static int HRESULT_FROM_WIN32(uint x)
	{
		uint result;
		if ((int)x <= 0)
		{
			result = x;
		}
		else
		{
			result = x & 65535u | 2147942400u;
		}
		return (int)result;
	}

	/// <summary>
	/// Uses spin count 0 and returns 0 on success; on failure it returns GetLastError converted by
	/// the same rule as HRESULT_FROM_WIN32, so callers must see 0 before locking the section.
	/// </summary>
	internal unsafe static int CriticalSectionInit(CCriticalSection* section)
	{
		if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)(unchecked((nint)section + 8L)), 0u) == 0)
		{
			uint num = GetLastError();
			uint result;
			if ((int)num <= 0)
			{
				result = num;
			}
			else
			{
				result = num & 65535u | 2147942400u;
			}
			return (int)result;
		}
		return 0;
	}

	/// <summary>
	/// Reads nothing from other and returns allocator unchanged; ForwardAllocator below is likewise
	/// an identity.
	/// </summary>
	internal unsafe static std.jy* AllocatorCopy(std.jy* allocator, std.jy* other)
	{
		return allocator;
	}

	internal unsafe static std.jy* ForwardAllocator(std.jy* argument)
	{
		return argument;
	}

	internal unsafe static void ContainerOrphanAll(std._Container_base0* container)
	{
	}

	/// <summary>
	/// True when the word at offset 20 exceeds 15, the same test StringTidyDeallocate uses to
	/// decide whether a separate block must be freed.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringLargeStringEngaged(std.mo* value)
	{
		return (uint)(*(int*)((byte*)value + 20)) > 15u;
	}

	/// <summary>
	/// Sizes of 4096 or more came from AllocateManuallyVectorAligned, so the real block start is
	/// read from the 4 bytes before pointer and the size grows by the 35 padding bytes to match the
	/// original request.
	/// </summary>
	internal unsafe static void DeallocateBytes(void* pointer, uint bytes)
	{
		if (bytes >= 4096u)
		{
			bytes += 35u;
			uint container = (uint)(*(int*)((byte*)pointer - 4));
			// The raw start must lie 4 to 35 bytes below pointer: pointer 0x1020 with stored
			// 0x1004 gives 0x1020-0x1004-4 = 24, within 31, so 0x1004 is freed; any other
			// distance, including a stored value above pointer that wraps to a huge unsigned
			// number, goes to _invoke_watson.
			if ((nuint)((nint)pointer - (int)container - 4) <= 31u)
			{
				pointer = (void*)container;
			}
			else
			{
				_invoke_watson(null, null, null, 0u, 0u);
			}
		}
		delete(pointer, bytes);
	}

	/// <summary>
	/// Same recovery as DeallocateBytes for count bytes, e.g. count 5000 ends as delete(raw, 5035);
	/// the allocator argument is not read.
	/// </summary>
	internal unsafe static void AllocatorDeallocate(std.jy* allocator, sbyte* pointer, uint count)
	{
		uint bytes = count;
		void* block = (void*)pointer;
		if (count >= 4096u)
		{
			bytes = count + 35u;
			uint container = (uint)(*(int*)((byte*)pointer - 4));
			if ((nuint)((nint)pointer - (int)container - 4) <= 31u)
			{
				block = (void*)container;
			}
			else
			{
				_invoke_watson(null, null, null, 0u, 0u);
			}
		}
		delete(block, bytes);
	}

	/// <summary>
	/// Frees capacity+1 bytes to match AllocateForCapacity, so capacity 4095 already reaches 4096
	/// and takes the aligned path.
	/// </summary>
	internal unsafe static void DeallocateForCapacity(std.jy* allocator, sbyte* oldPointer, uint capacity)
	{
		uint bytes = capacity + 1u;
		void* block = (void*)oldPointer;
		if (bytes >= 4096u)
		{
			bytes += 35u;
			uint container = (uint)(*(int*)((byte*)oldPointer - 4));
			if ((nuint)((nint)oldPointer - (int)container - 4) <= 31u)
			{
				block = (void*)container;
			}
			else
			{
				_invoke_watson(null, null, null, 0u, 0u);
			}
		}
		delete(block, bytes);
	}

	internal unsafe static void DestroyPointer(sbyte** obj)
	{
	}

	internal unsafe static void BufferUnionCreate(std.mo._Bxty* buffer)
	{
	}

	/// <summary>
	/// When the word at offset 20 exceeds 15, the block whose address is at offset 0 is freed as
	/// capacity+1 bytes with the same aligned-block recovery; either way the object is then reset
	/// to 0 at offset 16, 15 at offset 20 and a zero first byte.
	/// </summary>
	internal unsafe static void StringTidyDeallocate(std.jx* str)
	{
		uint capacity = (uint)(*(int*)((byte*)str + 20));
		if (capacity > 15u)
		{
			uint bytes = capacity + 1u;
			void* block = (void*)(*(int*)str);
			if (bytes >= 4096u)
			{
				bytes += 35u;
				uint container = (uint)(*(int*)((byte*)block - 4));
				if ((nuint)((nint)block - (int)container - 4) <= 31u)
				{
					block = (void*)container;
				}
				else
				{
					_invoke_watson(null, null, null, 0u, 0u);
				}
			}
			delete(block, bytes);
		}
		*(int*)((byte*)str + 16) = 0;
		*(int*)((byte*)str + 20) = 15;
		*(sbyte*)str = 0;
	}

	internal unsafe static void BufferUnionDestroy(std.mo._Bxty* buffer)
	{
	}

	internal unsafe static void StringValDestroy(std.mo* value)
	{
	}

	internal unsafe static void CompressedPairDestroy(std.mp* pair)
	{
	}

	/// <summary>
	/// Reinterprets the pair's own address as the allocator; no field is read, and the const and
	/// string variants below do the same.
	/// </summary>
	internal unsafe static std.jy* GetAllocatorFromPair(std.mp* pair)
	{
		return (std.jy*)pair;
	}

	internal unsafe static std.jy* GetStringAllocator(std.jx* str)
	{
		return (std.jy*)str;
	}

	internal unsafe static std._Fake_proxy_ptr_impl* FakeProxyCreate(std._Fake_proxy_ptr_impl* proxy, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return proxy;
	}

	/// <summary>
	/// Reports the full 32-bit range regardless of the allocator.
	/// </summary>
	internal unsafe static uint AllocatorMaxSize(std.jy* allocator)
	{
		return uint.MaxValue;
	}

	internal unsafe static std.jy* GetAllocatorFromPairConst(std.mp* pair)
	{
		return (std.jy*)pair;
	}

	internal unsafe static std.jy* GetStringAllocatorConst(std.jx* str)
	{
		return (std.jy*)str;
	}

	/// <summary>
	/// On a tie the left pointer is returned; the result points at one of the inputs, not at a
	/// copy.
	/// </summary>
	internal unsafe static uint* MaxOf(uint* left, uint* right)
	{
		uint* result;
		if (*left >= *right)
		{
			result = left;
		}
		else
		{
			result = right;
		}
		return result;
	}

	/// <summary>
	/// Returns left when the values are equal or left is smaller: 3 and 3 give left, 4 and 2 give
	/// right.
	/// </summary>
	internal unsafe static uint* MinOf(uint* left, uint* right)
	{
		uint* result;
		if (*right >= *left)
		{
			result = left;
		}
		else
		{
			result = right;
		}
		return result;
	}

	internal static int IntMax()
	{
		return 2147483647;
	}

	/// <summary>
	/// Returns int.MaxValue whatever str holds.
	/// </summary>
	internal unsafe static uint StringMaxSize(std.jx* str)
	{
		return int.MaxValue;
	}

	/// <summary>
	/// Adds 35 bytes so the result can be rounded up to a 32-byte boundary while still leaving 4
	/// bytes below it for the raw block address that the deallocation helpers read back.
	/// </summary>
	internal unsafe static void* AllocateManuallyVectorAligned(uint bytes)
	{
		uint total = bytes + 35u;
		// If adding 35 wraps past 32 bits, total is not larger than bytes, e.g. 0xFFFFFFF0 gives
		// 0x13, and hrl is called.
		if (total <= bytes)
		{
			hrl();
		}
		uint block = (uint)@new(total);
		if (block == 0u)
		{
			_invoke_watson(null, null, null, 0u, 0u);
		}
		// Example: raw block 0x1004 gives 0x1027 masked to 0x1020, and 0x1004 is stored at 0x101C.
		void* aligned = (void*)((block + 35u) & 4294967264u);
		*(int*)((byte*)aligned - 4) = (int)block;
		return aligned;
	}

	internal unsafe static void* DefaultAllocate(uint bytes)
	{
		void* result = @new(bytes);
		return result;
	}

	/// <summary>
	/// Zero bytes gives null without allocating; 4096 and above takes the aligned path so the
	/// size-based deallocation helpers can find the raw block; smaller sizes go straight to new.
	/// </summary>
	internal unsafe static void* Allocate(uint bytes)
	{
		if (bytes == 0u)
		{
			return null;
		}
		if (bytes >= 4096u)
		{
			return AllocateManuallyVectorAligned(bytes);
		}
		return @new(bytes);
	}

	internal static uint GetSizeOfN(uint count)
	{
		return count;
	}

	/// <summary>
	/// Same three-way choice as Allocate, keyed on count; the allocator is not read.
	/// </summary>
	internal unsafe static sbyte* AllocatorAllocate(std.jy* allocator, uint count)
	{
		void* block;
		if (count == 0u)
		{
			block = null;
		}
		else if (count >= 4096u)
		{
			block = AllocateManuallyVectorAligned(count);
		}
		else
		{
			block = @new(count);
		}
		return (sbyte*)block;
	}

	/// <summary>
	/// *count is read but never changed, so the caller gets exactly the size it asked for.
	/// </summary>
	internal unsafe static sbyte* AllocateAtLeast(std.jy* allocator, uint* count)
	{
		uint num = *count;
		void* block;
		if (num == 0u)
		{
			block = null;
		}
		else if (num >= 4096u)
		{
			block = AllocateManuallyVectorAligned(num);
		}
		else
		{
			block = @new(num);
		}
		return (sbyte*)block;
	}

	/// <summary>
	/// Requests capacity+1 bytes by bumping *capacity and restoring it afterwards, so capacity 15
	/// asks for 16 bytes and the caller's value is unchanged on return.
	/// </summary>
	internal unsafe static sbyte* AllocateForCapacity(std.jy* allocator, uint* capacity)
	{
		*(int*)capacity = *(int*)capacity + 1;
		uint num = *capacity;
		void* block;
		if (num == 0u)
		{
			block = null;
		}
		else if (num >= 4096u)
		{
			block = AllocateManuallyVectorAligned(num);
		}
		else
		{
			block = @new(num);
		}
		*(int*)capacity = *(int*)capacity - 1;
		return (sbyte*)block;
	}

	internal unsafe static void* @new(uint _Size, void* _Where)
	{
		void* result = _Where;
		return result;
	}

	internal unsafe static sbyte** AddressOfPointer(sbyte** value)
	{
		return value;
	}

	internal unsafe static sbyte** ForwardPointer(sbyte** argument)
	{
		return argument;
	}

	/// <summary>
	/// Copies the pointer as a 4-byte word; pointers are handled as 32-bit values throughout, so
	/// this layout holds only where pointers are 4 bytes.
	/// </summary>
	internal unsafe static void ConstructPointer(sbyte** obj, sbyte** value)
	{
		*(int*)obj = *(int*)value;
	}

	internal unsafe static void AssignChar(sbyte* left, sbyte* right)
	{
		*left = *right;
	}

	internal unsafe static sbyte* UnfancyChars(sbyte* pointer)
	{
		return pointer;
	}

	internal unsafe static void FakeProxyRelease(std._Fake_proxy_ptr_impl* proxy)
	{
	}

	/// <summary>
	/// Only -2147024882 leads to AfxThrowMemoryException; every other hr, zero included, reaches
	/// AfxThrowOleException.
	/// </summary>
	internal static void ThrowHResult(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	/// <summary>
	/// Count is at offset 8 and the data pointer at offset 4, with 4-byte elements, so index 2 over
	/// data at 0x2000 yields 0x2008; an index outside 0..count-1 calls AfxThrowInvalidArgException,
	/// and the null after it is reached only if that call returns.
	/// </summary>
	internal unsafe static ATL.it* StringArrayGetAt(CStringArray* array, int index)
	{
		if (index >= 0 && index < *(int*)((byte*)array + 8))
		{
			return (ATL.it*)(index * 4 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	/// <summary>
	/// Passes the current count to qmm as the position and returns the count read before the call.
	/// </summary>
	internal unsafe static int StringArrayAdd(CStringArray* array, ATL.it* newElement)
	{
		int num = *(int*)((byte*)array + 8);
		qmm(array, num, newElement);
		return num;
	}

	internal unsafe static void StringArrayRemoveAll(CStringArray* array)
	{
		qmn(array, 0, -1);
	}

	internal unsafe static int StringArrayGetSize(CStringArray* array)
	{
		return *(int*)((byte*)array + 8);
	}

	internal unsafe static void delete(void* A_0, void* A_1, en.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void* @new(uint __unnamed000, void* _Where, en.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Always calls the wide CreateDirectoryW and returns its nonzero-on-success result unchanged.
	/// </summary>
	internal unsafe static int CreateDirectory(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
	{
		return CreateDirectoryW(lpPathName, lpSecurityAttributes);
	}

	/// <summary>
	/// Passes second through qmu and reports true only when qna returns 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringsEqual(ATL.it* first, ATL.it* second)
	{
		return qna(first, qmu((ATL.jz*)second)) == 0;
	}

	internal unsafe static void delete(void* A_0, void* A_1, ce.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void* @new(uint __unnamed000, void* _Where, ce.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Count is the word at offset 12: returns 1 for 0, else 0.
	/// </summary>
	internal unsafe static int MapIsEmpty(CMapStringToString* map)
	{
		return *(int*)((byte*)map + 12) == 0 ? 1 : 0;
	}

	/// <summary>
	/// Returns -1 (~0) when the count at offset 12 is nonzero and null for an empty map.
	/// </summary>
	internal unsafe static __POSITION* MapGetStartPosition(CMapStringToString* map)
	{
		int position = 0;
		if (*(int*)((byte*)map + 12) != 0)
		{
			position = ~position;
		}
		return (__POSITION*)position;
	}

	internal unsafe static int MapGetCount(CMapStringToString* map)
	{
		return *(int*)((byte*)map + 12);
	}

	/// <summary>
	/// Same bounds check and element address as StringArrayGetAt; StringArrayIndex below repeats
	/// it.
	/// </summary>
	internal unsafe static ATL.it* StringArrayElementAt(CStringArray* array, int index)
	{
		if (index >= 0 && index < *(int*)((byte*)array + 8))
		{
			return (ATL.it*)(index * 4 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal unsafe static ATL.it* StringArrayIndex(CStringArray* array, int index)
	{
		if (index >= 0 && index < *(int*)((byte*)array + 8))
		{
			return (ATL.it*)(index * 4 + *(int*)((byte*)array + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal unsafe static void MapSetAt(CMapStringToString* map, char* key, char* newValue)
	{
		qmk(qng(map, key), newValue);
	}

	/// <summary>
	/// CUploadingFolderInfo as used here: int status at 0, path object at 4, name object at 28,
	/// flag bytes at 52 and 53.
	/// </summary>
	internal unsafe static FolderStatus FolderInfoGetStatus(CUploadingFolderInfo* folder)
	{
		return (FolderStatus)(*(int*)folder);
	}

	internal unsafe static std.jx* FolderInfoGetPath(CUploadingFolderInfo* folder)
	{
		return (std.jx*)((byte*)folder + 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderInfoGetFirstFlag(CUploadingFolderInfo* folder)
	{
		return *(byte*)((byte*)folder + 52) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderInfoGetSecondFlag(CUploadingFolderInfo* folder)
	{
		return *(byte*)((byte*)folder + 53) != 0;
	}

	internal unsafe static void FolderInfoSetStatus(CUploadingFolderInfo* folder, FolderStatus status)
	{
		*(int*)folder = (int)status;
	}

	/// <summary>
	/// Goes through StdStringAssign, so assigning a name object to itself leaves it untouched.
	/// </summary>
	internal unsafe static void FolderInfoSetName(CUploadingFolderInfo* folder, std.jx* name)
	{
		StdStringAssign((std.jx*)((byte*)folder + 28), name);
	}

	internal unsafe static void FolderInfoSetFirstFlag(CUploadingFolderInfo* folder, [MarshalAs(UnmanagedType.U1)] bool flag)
	{
		*((byte*)folder + 52) = (flag ? ((byte)1) : ((byte)0));
	}

	internal unsafe static void FolderInfoSetSecondFlag(CUploadingFolderInfo* folder, [MarshalAs(UnmanagedType.U1)] bool flag)
	{
		*((byte*)folder + 53) = (flag ? ((byte)1) : ((byte)0));
	}

	/// <summary>
	/// Three int counters at offsets 8, 12 and 16.
	/// </summary>
	internal unsafe static int ProgressGetFirstCount(CBackupProgressInfo* progress)
	{
		return *(int*)((byte*)progress + 8);
	}

	internal unsafe static int ProgressGetSecondCount(CBackupProgressInfo* progress)
	{
		return *(int*)((byte*)progress + 12);
	}

	internal unsafe static int ProgressGetThirdCount(CBackupProgressInfo* progress)
	{
		return *(int*)((byte*)progress + 16);
	}

	/// <summary>
	/// A nonzero word at offset 4 leads to terminate; ThreadJoinable reads the same word, so it
	/// must be zero before destruction.
	/// </summary>
	internal unsafe static void ThreadDestroy(std.thread* thread)
	{
		if (*(int*)((byte*)thread + 4) != 0)
		{
			terminate();
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ThreadJoinable(std.thread* thread)
	{
		return *(int*)((byte*)thread + 4) != 0;
	}

	/// <summary>
	/// CBackupController flag bytes sit at 8, 9 and 12 through 18, one per accessor; each setter
	/// stores 1 or 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetFirstStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 8) != 0;
	}

	/// <summary>
	/// A true value also calls lpr with lpk's result, after byte 9 is stored; false only clears the
	/// byte; 1 is returned in both cases.
	/// </summary>
	internal unsafe static int ControllerSetSecondStatus(CBackupController* controller, [MarshalAs(UnmanagedType.U1)] bool status)
	{
		*((byte*)controller + 9) = (status ? ((byte)1) : ((byte)0));
		if (status == true)
		{
			lpr(lpk());
		}
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetSecondStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 9) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetThirdStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 12) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetFourthStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 13) != 0;
	}

	internal unsafe static void ControllerSetFifthStatus(CBackupController* controller, [MarshalAs(UnmanagedType.U1)] bool status)
	{
		*((byte*)controller + 14) = (status ? ((byte)1) : ((byte)0));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetFifthStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 14) != 0;
	}

	internal unsafe static void ControllerSetSixthStatus(CBackupController* controller, [MarshalAs(UnmanagedType.U1)] bool status)
	{
		*((byte*)controller + 15) = (status ? ((byte)1) : ((byte)0));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetSixthStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 15) != 0;
	}

	/// <summary>
	/// This helper can only set byte 16 to 1.
	/// </summary>
	internal unsafe static void ControllerRaiseSeventhStatus(CBackupController* controller)
	{
		*((byte*)controller + 16) = 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetSeventhStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 16) != 0;
	}

	internal unsafe static void ControllerSetEighthStatus(CBackupController* controller, [MarshalAs(UnmanagedType.U1)] bool status)
	{
		*((byte*)controller + 17) = (status ? ((byte)1) : ((byte)0));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetEighthStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 17) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ControllerGetNinthStatus(CBackupController* controller)
	{
		return *(byte*)((byte*)controller + 18) != 0;
	}

	internal unsafe static void ControllerSetNinthStatus(CBackupController* controller, [MarshalAs(UnmanagedType.U1)] bool status)
	{
		*((byte*)controller + 18) = (status ? ((byte)1) : ((byte)0));
	}

	/// <summary>
	/// Reads the folder pointer from the first word of info; a null folder gives false without
	/// calling iau, otherwise the result is iau's for offset 4 of the folder and the stored name
	/// pointer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderMatcher1Invoke(fw.__l2.ni* matcher, std.pb* info)
	{
		uint folder = (uint)(*(int*)info);
		if (folder != 0u)
		{
			int name = *(int*)matcher;
			if (iau((std.jx*)(folder + 4u), (std.jx*)name))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stores only the name's address, so the name object must outlive the matcher; every Create
	/// helper below does the same.
	/// </summary>
	internal unsafe static fw.__l2.ni* FolderMatcher1Create(fw.__l2.ni* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	internal unsafe static fu.__l2.nn* FolderMatcher2Create(fu.__l2.nn* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	/// <summary>
	/// Same test as FolderMatcher1Invoke, written with an early return; matchers 4, 5 and 6 repeat
	/// it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderMatcher3Invoke(fx.__l2.no* matcher, std.pb* info)
	{
		uint folder = (uint)(*(int*)info);
		if (folder == 0u)
		{
			return false;
		}
		int name = *(int*)matcher;
		return iau((std.jx*)(folder + 4u), (std.jx*)name);
	}

	internal unsafe static fx.__l2.no* FolderMatcher3Create(fx.__l2.no* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderMatcher4Invoke(gd.__l2.np* matcher, std.pb* info)
	{
		uint folder = (uint)(*(int*)info);
		if (folder == 0u)
		{
			return false;
		}
		int name = *(int*)matcher;
		return iau((std.jx*)(folder + 4u), (std.jx*)name);
	}

	internal unsafe static gd.__l2.np* FolderMatcher4Create(gd.__l2.np* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderMatcher5Invoke(ga.__l2.nt* matcher, std.pb* info)
	{
		uint folder = (uint)(*(int*)info);
		if (folder != 0u)
		{
			int name = *(int*)matcher;
			if (iau((std.jx*)(folder + 4u), (std.jx*)name))
			{
				return true;
			}
		}
		return false;
	}

	internal unsafe static ga.__l2.nt* FolderMatcher5Create(ga.__l2.nt* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderMatcher6Invoke(ft.__l2.nw* matcher, std.pb* info)
	{
		uint folder = (uint)(*(int*)info);
		if (folder != 0u)
		{
			int name = *(int*)matcher;
			if (iau((std.jx*)(folder + 4u), (std.jx*)name))
			{
				return true;
			}
		}
		return false;
	}

	internal unsafe static ft.__l2.nw* FolderMatcher6Create(ft.__l2.nw* matcher, std.jx* name)
	{
		*(int*)matcher = (int)name;
		return matcher;
	}

	/// <summary>
	/// Zeroes the object pointer at 0 and the counter at 4; PtrBaseInit does the same for its type.
	/// </summary>
	internal unsafe static std.pb* SharedPtrInit(std.pb* pointer)
	{
		*(int*)pointer = 0;
		*(int*)((byte*)pointer + 4) = 0;
		return pointer;
	}

	internal unsafe static std.pc* PtrBaseInit(std.pc* pointer)
	{
		*(int*)pointer = 0;
		*(int*)((byte*)pointer + 4) = 0;
		return pointer;
	}

	/// <summary>
	/// Moves the vector returned by qnk into the worker through StringVectorMove, leaving that
	/// source's three words zeroed.
	/// </summary>
	internal unsafe static fm.__l2.pe* WorkerLambdaCreate(fm.__l2.pe* worker, std.pd* folders)
	{
		StringVectorMove((std.pd*)worker, qnk(folders));
		return worker;
	}

	internal unsafe static void WorkerLambdaDestroy(fm.__l2.pe* worker)
	{
		ial((std.pd*)worker);
	}

	/// <summary>
	/// Returns the raw object pointer from the first word; the counter is not touched.
	/// </summary>
	internal unsafe static CUploadingFolderInfo* SharedPtrGet(std.pb* pointer)
	{
		return (CUploadingFolderInfo*)(*(int*)pointer);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StdStringsEqual(std.jx* left, std.jx* right)
	{
		return iau(left, right);
	}

	internal unsafe static std.pb* IteratorDereference(std.nj* iterator)
	{
		return (std.pb*)(*(int*)iterator);
	}

	internal unsafe static std.pb* IteratorArrow(std.nj* iterator)
	{
		return (std.pb*)(*(int*)iterator);
	}

	internal unsafe static std.pd* ForwardStringVector(std.pd* argument)
	{
		return argument;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SharedPtrEqualsNull(std.pb* left, void* unused)
	{
		return *(int*)left == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SharedPtrNotEqualsNull(std.pb* left, void* unused)
	{
		return *(int*)left != 0;
	}

	/// <summary>
	/// Passes the worker to hzi and returns the thread object.
	/// </summary>
	internal unsafe static std.thread* ThreadCreate(std.thread* thread, fm.__l2.pe* function)
	{
		hzi(thread, function);
		return thread;
	}

	internal unsafe static gh.__l2.pa* FunctorCopy(gh.__l2.pa* functor, gh.__l2.pa* function)
	{
		return functor;
	}

	/// <summary>
	/// Element size is 4, so begin 0x100 and end 0x10C give (0x10C-0x100)&gt;&gt;2 = 3.
	/// </summary>
	internal unsafe static uint StringVectorSize(std.pd* vector)
	{
		return (uint)(*(int*)((byte*)vector + 4) - *(int*)vector >> 2);
	}

	internal unsafe static ATL.it* StringVectorEnd(std.pd* vector)
	{
		return (ATL.it*)(*(int*)((byte*)vector + 4));
	}

	internal unsafe static ATL.it* StringVectorBegin(std.pd* vector)
	{
		return (ATL.it*)(*(int*)vector);
	}

	internal unsafe static void StringVectorDestroy(std.pd* vector)
	{
		ial(vector);
	}

	/// <summary>
	/// Reads all three words of right into locals before zeroing it and writing vector, so moving
	/// an object onto itself keeps its values; otherwise right is left with no storage.
	/// </summary>
	internal unsafe static std.pd* StringVectorMove(std.pd* vector, std.pd* right)
	{
		ATL.it* first;
		ATL.it* last;
		ATL.it* end = (ATL.it*)(*(int*)((byte*)right + 8));
		*(int*)((byte*)right + 8) = 0;
		last = (ATL.it*)(*(int*)((byte*)right + 4));
		*(int*)((byte*)right + 4) = 0;
		first = (ATL.it*)(*(int*)right);
		*(int*)right = 0;
		*(int*)vector = (int)first;
		*(int*)((byte*)vector + 4) = (int)last;
		*(int*)((byte*)vector + 8) = (int)end;
		return vector;
	}

	/// <summary>
	/// Compares only the first words of both iterators.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.nu* iterator, std.nu* right)
	{
		return *(int*)iterator != *(int*)right;
	}

	internal unsafe static std.pb* IteratorUnwrap(std.nj* iterator)
	{
		return (std.pb*)(*(int*)iterator);
	}

	/// <summary>
	/// Empty when begin at offset 0 equals end at offset 4; the capacity end is at offset 8.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FolderVectorEmpty(std.pf* vector)
	{
		return *(int*)vector == *(int*)((byte*)vector + 4);
	}

	internal unsafe static std.pb* FolderVectorEndPointer(std.pf* vector)
	{
		return (std.pb*)(*(int*)((byte*)vector + 4));
	}

	internal unsafe static std.pb* FolderVectorBeginPointer(std.pf* vector)
	{
		return (std.pb*)(*(int*)vector);
	}

	internal unsafe static std.nj* FolderVectorEnd(std.pf* vector, std.nj* result)
	{
		*(int*)result = *(int*)((byte*)vector + 4);
		return result;
	}

	internal unsafe static std.nj* FolderVectorBegin(std.pf* vector, std.nj* result)
	{
		*(int*)result = *(int*)vector;
		return result;
	}

	/// <summary>
	/// Calls iai on each 8-byte element from begin to end, then sets end back to begin; the storage
	/// itself is not freed.
	/// </summary>
	internal unsafe static void FolderVectorClear(std.pf* vector)
	{
		uint first = (uint)(*(int*)vector);
		uint last = (uint)(*(int*)((byte*)vector + 4));
		if (first != last)
		{
			std.pb* current = (std.pb*)first;
			while ((uint)current != last)
			{
				iai((std.pc*)current);
				current = (std.pb*)((byte*)current + 8);
			}
			*(int*)((byte*)vector + 4) = *(int*)vector;
		}
	}

	/// <summary>
	/// While end differs from the capacity word at offset 8, ibi is called; when they match, ibj
	/// receives the end position along with value.
	/// </summary>
	internal unsafe static void FolderVectorPushBack(std.pf* vector, std.pb* value)
	{
		uint end = (uint)(*(int*)((byte*)vector + 4));
		if ((int)end != *(int*)((byte*)vector + 8))
		{
			ibi(vector, value);
		}
		else
		{
			ibj(vector, (std.pb*)end, value);
		}
	}

	internal unsafe static void FolderVectorDestroy(std.pf* vector)
	{
		ias(vector);
	}

	/// <summary>
	/// Three zero words give a vector for which FolderVectorEmpty reports true.
	/// </summary>
	internal unsafe static std.pf* FolderVectorInit(std.pf* vector)
	{
		*(int*)vector = 0;
		*(int*)((byte*)vector + 4) = 0;
		*(int*)((byte*)vector + 8) = 0;
		return vector;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SharedPtrHasValue(std.pb* pointer)
	{
		return *(int*)pointer != 0;
	}

	/// <summary>
	/// Same per-element release that FolderVectorClear and DestroyRange use.
	/// </summary>
	internal unsafe static void SharedPtrDestroy(std.pb* pointer)
	{
		iai((std.pc*)pointer);
	}

	/// <summary>
	/// Copies object and counter, then zeroes right, without calling iai on either side.
	/// </summary>
	internal unsafe static std.pb* SharedPtrMove(std.pb* pointer, std.pb* right)
	{
		*(int*)pointer = *(int*)right;
		*(int*)((byte*)pointer + 4) = *(int*)((byte*)right + 4);
		*(int*)right = 0;
		*(int*)((byte*)right + 4) = 0;
		return pointer;
	}

	/// <summary>
	/// Self-assignment returns at once. Length is at offset 16; the source characters are at offset
	/// 0 itself unless the word at 20 exceeds 15, in which case offset 0 holds their address; ibn
	/// then receives str, the characters and the length.
	/// </summary>
	internal unsafe static std.jx* StdStringAssign(std.jx* str, std.jx* right)
	{
		if ((long)str == (long)right)
		{
			std.jx* result = str;
			return result;
		}
		uint num = *(uint*)((byte*)right + 16);
		sbyte* ptr = (sbyte*)right;
		if (*(uint*)((byte*)right + 20) > 15)
		{
			ptr = (sbyte*)(*(int*)right);
		}
		ibn(str, ptr, num);
		return str;
	}

	[SpecialName]
	internal unsafe static gh.__l2.pa* FunctorAssign(gh.__l2.pa* functor, gh.__l2.pa* other)
	{
		return functor;
	}

	/// <summary>
	/// Stores only the pointer; the container argument is ignored, and VerifyRange below performs
	/// no check.
	/// </summary>
	internal unsafe static std.nj* IteratorCreate(std.nj* iterator, std.pb* pointer, std._Container_base0* container)
	{
		*(int*)iterator = (int)pointer;
		return iterator;
	}

	internal unsafe static void VerifyRange(std.nj* first, std.nj* last)
	{
	}

	internal unsafe static void IteratorSeek(std.nj* iterator, std.pb** unwrapped)
	{
		*(int*)iterator = *(int*)unwrapped;
	}

	internal unsafe static std.jx* ForwardStdString(std.jx* argument)
	{
		return argument;
	}

	internal unsafe static CUploadingFolderInfo* ForwardFolderInfo(CUploadingFolderInfo* value)
	{
		return value;
	}

	/// <summary>
	/// Overwrites both words without releasing what they held before.
	/// </summary>
	internal unsafe static void SharedPtrSetPointerAndRep(std.pb* pointer, CUploadingFolderInfo* folder, std._Ref_count_base* counter)
	{
		*(int*)pointer = (int)folder;
		*(int*)((byte*)pointer + 4) = (int)counter;
	}

	internal unsafe static fm.__l2.pe* ForwardWorkerLambda(fm.__l2.pe* argument)
	{
		return argument;
	}

	internal unsafe static std.pb* DereferencePointer(std.pb** iterator)
	{
		return (std.pb*)(*(int*)iterator);
	}

	internal unsafe static std.pb* DereferencePointerConst(std.pb** iterator)
	{
		return (std.pb*)(*(int*)iterator);
	}

	internal unsafe static std.pb* ForwardSharedPtr(std.pb* argument)
	{
		return argument;
	}

	internal unsafe static ATL.it* UnfancyString(ATL.it* pointer)
	{
		return pointer;
	}

	internal unsafe static std.pi* ForwardVectorAllocator(std.pi* argument)
	{
		return argument;
	}

	/// <summary>
	/// Stores the new word and returns the old one.
	/// </summary>
	internal unsafe static ATL.it* ExchangeStringPointer(ATL.it** value, void** newValue)
	{
		int old = *(int*)value;
		*(int*)value = *(int*)newValue;
		return (ATL.it*)old;
	}

	/// <summary>
	/// Writes first, last and end at offsets 0, 4 and 8; tag and allocator are not read.
	/// </summary>
	internal unsafe static std.pj* CompressedPairCreate(std.pj* pair, std._One_then_variadic_args_t tag, std.pi* allocator, ATL.it** first, ATL.it** last, ATL.it** end)
	{
		*(int*)pair = *(int*)first;
		*(int*)((byte*)pair + 4) = *(int*)last;
		*(int*)((byte*)pair + 8) = *(int*)end;
		return pair;
	}

	internal unsafe static std.pb* UnfancySharedPtr(std.pb* pointer)
	{
		return pointer;
	}

	internal unsafe static std.pk* ForwardVectorValue(std.pk* value)
	{
		return value;
	}

	/// <summary>
	/// Calls iai on each 8-byte element in [first, last); first equal to last does nothing, and the
	/// allocator is unused.
	/// </summary>
	internal unsafe static void DestroyRange(std.pb* first, std.pb* last, std.pl* allocator)
	{
		while ((long)first != (long)last)
		{
			iai((std.pc*)first);
			first = (std.pb*)((byte*)first + 8);
		}
	}

	/// <summary>
	/// Calls hyw for each pair, advancing both by 8, and returns one past the last destination
	/// written, or destination itself for an empty range.
	/// </summary>
	internal unsafe static std.pb* MoveRange(std.pb* first, std.pb* last, std.pb* destination)
	{
		while ((long)first != (long)last)
		{
			hyw(destination, first);
			destination = (std.pb*)((byte*)destination + 8);
			first = (std.pb*)((byte*)first + 8);
		}
		return destination;
	}

	internal unsafe static std.pb* AddressOfSharedPtr(std.pb* pointer)
	{
		return pointer;
	}

	/// <summary>
	/// Releases the single element with iai; the allocator is not read.
	/// </summary>
	internal unsafe static void AllocatorDestroy(std.pl* allocator, std.pb* pointer)
	{
		iai((std.pc*)pointer);
	}
}
