internal partial class Module1
{
	/// <summary>
	/// Moves the handle held by _Rhs into a and closes the handle a held before, then returns a.
	/// _Rhs is read first and set to -1 before a is overwritten, so moving a handle onto itself
	/// still works: with both pointing at handle h, num becomes -1, a gets h back, and only -1 is
	/// passed to the close call.
	/// </summary>
	internal static unsafe std.filesystem._Find_file_handle* lfs(std.filesystem._Find_file_handle* a, std.filesystem._Find_file_handle* _Rhs)
	{
		__std_fs_dir_handle _Val = ((__std_fs_dir_handle)(*(int*)_Rhs));
		*(int*)_Rhs = -1;
		int num = *(int*)a;
		*(int*)a = (int)_Val;
		__std_fs_directory_iterator_close((__std_fs_dir_handle)num);
		return a;
	}

	/// <summary>
	/// The three-word layout kept by lhh and lhn puts the end position at offset 4. Stepping back
	/// one 4-byte handle from it gives the address of the last stored element, so a must hold at
	/// least one element.
	/// </summary>
	internal static unsafe std.filesystem._Find_file_handle* lft(std.aeh* a)
	{
		return (std.filesystem._Find_file_handle*)(*(int*)((nint)a + 4) - 4);
	}

	internal static unsafe void lfu(std.aeh* a, std.filesystem._Find_file_handle* A_0, std.filesystem._Find_file_handle* A_1)
	{
	}

	internal static unsafe void lfx(std.ik* _First, std.ik* _Last)
	{
	}

	internal static unsafe std.ik* lfy(std.ik* _It)
	{
		return _It;
	}

	internal static unsafe std.ik* lfz(std.ik* _It)
	{
		return _It;
	}

	/// <summary>
	/// Steps the stored position back by 2 bytes, which is one UTF-16 char. lgc reads the char just
	/// before the stored position, so together these walk a string backwards.
	/// </summary>
	internal static unsafe std.ik* lga(std.ik* a)
	{
		*(int*)a = (int)(*(int*)a) - 2;
		return a;
	}

	internal static unsafe bool lgb(std.ik* _Left, std.ik* _Right)
	{
		// Equality is decided only by the stored position, never by the chars there.
		return (byte)((*(int*)_Left != *(int*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe char* lgc(std.ik* a)
	{
		// Yields the char just before the stored position rather than the one at it. So a position
		// one past a char reads that char.
		return (char*)(*(int*)a - 2);
	}

	internal static unsafe std.ik* lgd(std.ik* _Arg)
	{
		return _Arg;
	}

	internal static unsafe char** lgg(char** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Overwrites the stored position with _Right. No check is made that it lies in the same
	/// string.
	/// </summary>
	internal static unsafe std.ik* lgh(std.ik* a, char* _Right)
	{
		*(int*)a = (int)_Right;
		return a;
	}

	internal static unsafe char** lgi(std.ik* a)
	{
		return (char**)a;
	}

	/// <summary>
	/// The byte distance from _Left to _Right, halved to give a count of chars. With _Left at 100
	/// and _Right at 110 the result is 5; the result is negative if _Right lies before _Left.
	/// </summary>
	internal static unsafe int lgj(std.ik* _Left, std.ik* _Right)
	{
		return (int)(*(int*)_Right - *(int*)_Left) >> 1;
	}

	/// <summary>
	/// Both words, the object pointer and the reference-count pointer, start at zero, which marks
	/// an empty iterator.
	/// </summary>
	internal static unsafe std.filesystem.recursive_directory_iterator* ldv(std.filesystem.recursive_directory_iterator* a)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		return a;
	}

	/// <summary>
	/// Move-construct: the two words are copied from A_0 and then zeroed there, so only a keeps the
	/// shared state and destroying A_0 afterwards releases nothing.
	/// </summary>
	internal static unsafe std.filesystem.recursive_directory_iterator* qzi(std.filesystem.recursive_directory_iterator* a, std.filesystem.recursive_directory_iterator* A_0)
	{
		*(int*)a = 0;
		std.filesystem.recursive_directory_iterator* ptr = (std.filesystem.recursive_directory_iterator*)((nint)a + 4);
		*(int*)ptr = 0;
		*(int*)a = (int)(*(int*)A_0);
		*(int*)ptr = (int)(*(int*)((nint)A_0 + 4));
		*(int*)A_0 = 0;
		*(int*)((nint)A_0 + 4) = 0;
		return a;
	}

	internal static unsafe void lgq(std.filesystem.recursive_directory_iterator* a)
	{
		// Release is handed to lhy through the two-word layout that this type shares with std.aeg.
		lhy((std.aeg*)a);
	}

	internal static unsafe std.filesystem._Recursive_dir_enum_impl** lgr(std.filesystem._Recursive_dir_enum_impl** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void lgs(std.filesystem._Recursive_dir_enum_impl** _Left, std.filesystem._Recursive_dir_enum_impl** _Right)
	{
		// Swaps the two object pointers through a temporary; neither reference count is touched.
		std.filesystem._Recursive_dir_enum_impl* ptr = (std.filesystem._Recursive_dir_enum_impl*)(*(int*)_Left);
		*(int*)_Left = (int)(*(int*)_Right);
		*(int*)_Right = (int)ptr;
	}

	internal static unsafe void lgt(std.aeg* a, std.aeg* _Right)
	{
		// Swaps the object pointer and the reference-count pointer as a pair. The two words must
		// move together, or each object would be paired with the other's count.
		std.filesystem._Recursive_dir_enum_impl* ptr = (std.filesystem._Recursive_dir_enum_impl*)(*(int*)a);
		*(int*)a = (int)(*(int*)_Right);
		*(int*)_Right = (int)ptr;
		std._Ref_count_base* ptr2 = (std._Ref_count_base*)(*(int*)((nint)a + 4));
		*(int*)((nint)a + 4) = (int)(*(int*)((nint)_Right + 4));
		*(int*)((nint)_Right + 4) = (int)ptr2;
	}

	internal static unsafe void lgu(std.aef* a, std.aef* _Other)
	{
		// Same two-word swap as lgt, for the std.aef layout.
		std.filesystem._Recursive_dir_enum_impl* ptr = (std.filesystem._Recursive_dir_enum_impl*)(*(int*)a);
		*(int*)a = (int)(*(int*)_Other);
		*(int*)_Other = (int)ptr;
		std._Ref_count_base* ptr2 = (std._Ref_count_base*)(*(int*)((nint)a + 4));
		*(int*)((nint)a + 4) = (int)(*(int*)((nint)_Other + 4));
		*(int*)((nint)_Other + 4) = (int)ptr2;
	}

	internal static unsafe std.aej* lhd(std.aej* a)
	{
		return a;
	}

	/// <summary>
	/// All three words (first, last, end of storage) start at zero, which lhn treats as "nothing
	/// allocated".
	/// </summary>
	internal static unsafe std.aem* lhe(std.aem* a)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		*(int*)((nint)a + 8) = 0;
		return a;
	}

	internal static unsafe std.aek* lhf(std.aek* a, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		*(int*)((nint)a + 8) = 0;
		return a;
	}

	internal static unsafe std.aeh* lhh(std.aeh* a)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		*(int*)((nint)a + 8) = 0;
		return a;
	}

	internal static unsafe std.aej* qzk(std.aek* a)
	{
		return (std.aej*)a;
	}

	internal static unsafe std.aej* qzl(std.aeh* a)
	{
		return (std.aej*)a;
	}

	internal static unsafe void* lhi(std.filesystem._Find_file_handle* a, uint A_0)
	{
		// The handle is closed every time. Bit 0 of A_0 only chooses whether the 4-byte object
		// itself is also freed, and a is returned in both cases.
		__std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)a));
		if (((uint)A_0 & 1u) != 0)
		{
			delete(a, 4);
		}
		return (void*)a;
	}

	internal static unsafe void lhj(std.aej* __unnamed000, std.filesystem._Find_file_handle* _Ptr)
	{
		__std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)_Ptr));
	}

	internal static unsafe std.filesystem._Find_file_handle* lhk(std.filesystem._Find_file_handle* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void lhl(std.filesystem._Find_file_handle* _First, std.filesystem._Find_file_handle* _Last, std.aej* _Al)
	{
		// Closes every handle in the half-open range [_First, _Last), stepping one 4-byte handle
		// at a time; an empty range closes nothing.
		if (_First != _Last)
		{
			do
			{
				__std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)_First));
				_First = (std.filesystem._Find_file_handle*)((nint)_First + 4);
			}
			while (_First != _Last);
		}
	}

	internal static unsafe void lhm(std.aej* a, std.filesystem._Find_file_handle* _Ptr, uint _Count)
	{
		// The size in bytes is _Count times 4. Blocks of 4096 bytes or more store their real base
		// address in the word just before _Ptr, and are freed from that base with 35 extra bytes.
		// For example, _Count 1024 gives 4096, so 4131 bytes are freed from the stored base, while
		// _Count 10 frees 40 bytes at _Ptr directly.
		uint num = _Count << 2;
		void* ptr = _Ptr;
		if (num >= 4096)
		{
			num += 35;
			uint num2 = (uint)(*(int*)((nint)_Ptr - 4));
			// The stored base must lie at most 31 bytes below the word before _Ptr; any larger gap
			// goes to _invoke_watson instead of freeing.
			if ((nuint)((nint)_Ptr - (int)num2 - 4) > 31u)
			{
				_invoke_watson(null, null, null, 0u, 0u);
			}
			else
			{
				ptr = (void*)num2;
			}
		}
		delete(ptr, num);
	}

	internal static unsafe void lhn(std.aeh* a)
	{
		// A zero first pointer means no buffer was ever allocated, and in that case nothing is
		// closed, freed or reset.
		uint num = (uint)(*(int*)a);
		if (num != 0)
		{
			std.filesystem._Find_file_handle* ptr = (std.filesystem._Find_file_handle*)num;
			std.filesystem._Find_file_handle* ptr2 = (std.filesystem._Find_file_handle*)(*(int*)((nint)a + 4));
			std.filesystem._Find_file_handle* ptr3 = ptr;
			if (ptr3 != ptr2)
			{
				do
				{
					__std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)ptr3));
					ptr3 = (std.filesystem._Find_file_handle*)((nint)ptr3 + 4);
				}
				while (ptr3 != ptr2);
			}
			uint num2 = (uint)(*(int*)a);
			// The freed size comes from capacity (end of storage minus first), not from the count
			// in use, and is rounded down to whole 4-byte handles. It then goes through the same
			// 4096-byte rule as lhm.
			uint num3 = (uint)((int)((uint)(*(int*)((nint)a + 8)) - num2) >> 2 << 2);
			void* ptr4 = (void*)num2;
			if (num3 >= 4096)
			{
				num3 += 35;
				uint num4 = (uint)(*(int*)((int)ptr4 - 4));
				if ((uint)((int)ptr4 - (int)num4 - 4) > 31u)
				{
					_invoke_watson(null, null, null, 0u, 0u);
				}
				else
				{
					ptr4 = (void*)num4;
				}
			}
			// The three words are zeroed after freeing, so a second call finds a zero first
			// pointer and does nothing.
			delete(ptr4, num3);
			*(int*)a = 0;
			*(int*)((nint)a + 4) = 0;
			*(int*)((nint)a + 8) = 0;
		}
	}

	internal static unsafe void lho(std.aeh* a)
	{
		lhn(a);
	}

	internal static unsafe void lhq(std.filesystem._Recursive_dir_enum_impl* _Obj, std.filesystem._Dir_enum_impl._Creator* a, std.filesystem.directory_options* b)
	{
		// The options are read through b and passed on to lhp by value.
		lhp(_Obj, a, (std.filesystem.directory_options)(*(int*)b));
	}

	internal static unsafe std.aef* ldz(std.aef* a)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		return a;
	}

	internal static unsafe void lhs(std.aef* a, std.filesystem._Recursive_dir_enum_impl* _Px, std._Ref_count_base* _Rx)
	{
		*(int*)a = (int)_Px;
		*(int*)((nint)a + 4) = (int)_Rx;
	}

	internal static unsafe std.filesystem._Recursive_dir_enum_impl* lht(std.filesystem._Recursive_dir_enum_impl* _Val)
	{
		return _Val;
	}

	internal static unsafe std.aeg* lhu(std.aeg* a)
	{
		*(int*)a = 0;
		*(int*)((nint)a + 4) = 0;
		return a;
	}

	internal static unsafe void lhv(std.aeg* a, std.aeg* _Right)
	{
		*(int*)a = (int)(*(int*)_Right);
		*(int*)((nint)a + 4) = (int)(*(int*)((nint)_Right + 4));
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
	}

	internal static unsafe std.aef* lhw(std.aef* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.aef* qzj(std.aef* a, std.aef* _Right)
	{
		*(int*)a = (int)(*(int*)_Right);
		*(int*)((nint)a + 4) = (int)(*(int*)((nint)_Right + 4));
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		return a;
	}

	internal static unsafe void lhz(std.aef* a)
	{
		lhy((std.aeg*)a);
	}

	internal static unsafe _JalrotiaRecordEx* lih(CDataQueue* a)
	{
		// Everything from reading the front item through resetting the event happens under the
		// critical section at offset 24, so other threads see the queue and its event change
		// together.
		CDataQueue* ptr = (CDataQueue*)((nint)a + 24);
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)ptr);
		CDataQueue* ptr2 = (CDataQueue*)((nint)a + 4);
		_JalrotiaRecordEx* result = (_JalrotiaRecordEx*)(*(int*)kch((std.abx*)ptr2));
		kcf((std.abx*)ptr2);
		*(int*)((nint)a + 56) = (int)(*(int*)((nint)a + 56)) + 1;
		// Once the count at offset 20 reaches zero, the event at offset 48 is reset. While items
		// remain it stays as it was, so waiters are not blocked.
		if (*(int*)((nint)a + 20) == 0)
		{
			ResetEvent(*(int*)((nint)a + 48));
		}
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)ptr);
		return result;
	}

	internal static unsafe long lik(CBackupProgressInfo* a)
	{
		return *(long*)((nint)a + 24);
	}

	internal static unsafe CDBHelper* lil(CDBHelper* a)
	{
		return a;
	}

	internal static unsafe void lim(CDBHelper* a)
	{
	}

	internal static unsafe void* lip(CIDrFileInfo* a, uint A_0)
	{
		// mmg runs on a every time. Bit 0 of A_0 only decides whether the 24-byte object is freed
		// as well.
		mmg(a);
		if (((uint)A_0 & 1u) != 0)
		{
			delete(a, 24);
		}
		return (void*)a;
	}

	internal static unsafe uint lje(void* param)
	{
		// A null param skips cleanup. Otherwise the string is destroyed with qmj and its 4-byte
		// holder is freed, so param must not be used after this call. Both paths return 1.
		if (param != null)
		{
			qmj((ATL.it*)param);
			delete(param, 4);
		}
		return 1u;
	}

	internal static unsafe bool jdz(ATL.it* str1, char ch2)
	{
		// False only when qmv reports 1 and the char at index 0 equals ch2; any other result from
		// qmv gives true. For example, "/" with '/' gives false, while "//" or "x" with '/' gives
		// true.
		return (byte)((qmv((ATL.jz*)str1) != 1 || qqm((ATL.jz*)str1, 0) != ch2) ? 1 : 0) != 0;
	}

	internal static unsafe d.ht* lkg(d.ht* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* lkh(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void delete(void* A_0, void* A_1, ck.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, ck.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* lki(CDataQueue* a)
	{
		return (void*)(*(int*)((nint)a + 48));
	}

	internal static unsafe void delete(void* A_0, void* A_1, z.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe bool lkx(CDedupDB* a)
	{
		return lky(a);
	}

	/// <summary>
	/// Registers eight field records with mmd, one per 32-byte name slot at offsets 32, 64 and so
	/// on up to 256. Each record is a fresh 268-byte block: the name goes at the start, and two
	/// ints sit at offsets 260 and 264. After mmd, each record goes to qmi. The result is true no
	/// matter what mmd or qmi do.
	/// </summary>
	internal static unsafe bool lky(CDedupDB* a)
	{
		_fieldinfo* ptr = (_fieldinfo*)@new(268u);
		CDedupDB* ptr2 = (CDedupDB*)((nint)a + 32);
		_fieldinfo* ptr3 = ptr;
		// Copies byte by byte up to and including the first zero byte, so the name in the record
		// is terminated.
		while (true)
		{
			sbyte b = *(sbyte*)ptr2;
			*(sbyte*)ptr3 = b;
			ptr2 = (CDedupDB*)((nint)ptr2 + 1);
			ptr3 = (_fieldinfo*)((nint)ptr3 + 1);
			if (b == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr + 260) = 1;
		*(int*)((nint)ptr + 264) = 1;
		mmd((CIDrDB*)a, ptr);
		qmi(ptr);
		_fieldinfo* ptr4 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr5 = (CDedupDB*)((nint)a + 64);
		_fieldinfo* ptr6 = ptr4;
		while (true)
		{
			sbyte b2 = *(sbyte*)ptr5;
			*(sbyte*)ptr6 = b2;
			ptr5 = (CDedupDB*)((nint)ptr5 + 1);
			ptr6 = (_fieldinfo*)((nint)ptr6 + 1);
			if (b2 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr4 + 260) = 1;
		*(int*)((nint)ptr4 + 264) = 0;
		mmd((CIDrDB*)a, ptr4);
		qmi(ptr4);
		_fieldinfo* ptr7 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr8 = (CDedupDB*)((nint)a + 96);
		_fieldinfo* ptr9 = ptr7;
		while (true)
		{
			sbyte b3 = *(sbyte*)ptr8;
			*(sbyte*)ptr9 = b3;
			ptr8 = (CDedupDB*)((nint)ptr8 + 1);
			ptr9 = (_fieldinfo*)((nint)ptr9 + 1);
			if (b3 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr7 + 260) = 3;
		*(int*)((nint)ptr7 + 264) = 0;
		mmd((CIDrDB*)a, ptr7);
		qmi(ptr7);
		_fieldinfo* ptr10 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr11 = (CDedupDB*)((nint)a + 128);
		_fieldinfo* ptr12 = ptr10;
		while (true)
		{
			sbyte b4 = *(sbyte*)ptr11;
			*(sbyte*)ptr12 = b4;
			ptr11 = (CDedupDB*)((nint)ptr11 + 1);
			ptr12 = (_fieldinfo*)((nint)ptr12 + 1);
			if (b4 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr10 + 260) = 3;
		*(int*)((nint)ptr10 + 264) = 0;
		mmd((CIDrDB*)a, ptr10);
		qmi(ptr10);
		_fieldinfo* ptr13 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr14 = (CDedupDB*)((nint)a + 160);
		_fieldinfo* ptr15 = ptr13;
		while (true)
		{
			sbyte b5 = *(sbyte*)ptr14;
			*(sbyte*)ptr15 = b5;
			ptr14 = (CDedupDB*)((nint)ptr14 + 1);
			ptr15 = (_fieldinfo*)((nint)ptr15 + 1);
			if (b5 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr13 + 260) = 1;
		*(int*)((nint)ptr13 + 264) = 0;
		mmd((CIDrDB*)a, ptr13);
		qmi(ptr13);
		_fieldinfo* ptr16 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr17 = (CDedupDB*)((nint)a + 192);
		_fieldinfo* ptr18 = ptr16;
		while (true)
		{
			sbyte b6 = *(sbyte*)ptr17;
			*(sbyte*)ptr18 = b6;
			ptr17 = (CDedupDB*)((nint)ptr17 + 1);
			ptr18 = (_fieldinfo*)((nint)ptr18 + 1);
			if (b6 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr16 + 260) = 3;
		*(int*)((nint)ptr16 + 264) = 0;
		mmd((CIDrDB*)a, ptr16);
		qmi(ptr16);
		_fieldinfo* ptr19 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr20 = (CDedupDB*)((nint)a + 224);
		_fieldinfo* ptr21 = ptr19;
		while (true)
		{
			sbyte b7 = *(sbyte*)ptr20;
			*(sbyte*)ptr21 = b7;
			ptr20 = (CDedupDB*)((nint)ptr20 + 1);
			ptr21 = (_fieldinfo*)((nint)ptr21 + 1);
			if (b7 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr19 + 260) = 3;
		*(int*)((nint)ptr19 + 264) = 0;
		mmd((CIDrDB*)a, ptr19);
		qmi(ptr19);
		_fieldinfo* ptr22 = (_fieldinfo*)@new(268u);
		CDedupDB* ptr23 = (CDedupDB*)((nint)a + 256);
		_fieldinfo* ptr24 = ptr22;
		while (true)
		{
			sbyte b8 = *(sbyte*)ptr23;
			*(sbyte*)ptr24 = b8;
			ptr23 = (CDedupDB*)((nint)ptr23 + 1);
			ptr24 = (_fieldinfo*)((nint)ptr24 + 1);
			if (b8 == 0)
			{
				break;
			}
		}
		*(int*)((nint)ptr22 + 260) = 1;
		*(int*)((nint)ptr22 + 264) = 0;
		mmd((CIDrDB*)a, ptr22);
		qmi(ptr22);
		return true;
	}

	internal static unsafe char* llc(ATL.CComBSTR* a)
	{
		return (char*)(*(int*)a);
	}

	internal static unsafe bool lld(ATL.CComBSTR* a)
	{
		return (byte)((*(int*)a == 0) ? 1 : 0) != 0;
	}

	internal static unsafe ATL.CComBSTR* lle(ATL.CComBSTR* a, char* pSrc)
	{
		// Assigning the string already held does nothing. Without this check, the free below would
		// release the very string about to be copied.
		char* ptr = (char*)(*(int*)a);
		if ((nint)pSrc != (nint)ptr)
		{
			SysFreeString((uint)ptr);
			if (pSrc != null)
			{
				// A null pSrc leaves a null string. Otherwise a fresh copy is made. If allocation
				// fails, hsd gets E_OUTOFMEMORY and the string stays null rather than keeping the
				// freed pointer.
				ptr = SysAllocString(pSrc);
				*(int*)a = (int)ptr;
				if (ptr == null)
				{
					hsd(-2147024882);
					*(int*)a = 0;
				}
			}
			else
			{
				*(int*)a = 0;
			}
		}
		return a;
	}

	internal static unsafe void llf(ATL.CComBSTR* a)
	{
		SysFreeString((uint)(*(int*)a));
	}

	internal static unsafe ATL.CComBSTR* llg(ATL.CComBSTR* a)
	{
		*(int*)a = 0;
		return a;
	}

	internal static tagCLSCTX kmk(tagCLSCTX a, tagCLSCTX b)
	{
		// Combines the two context flag sets with a bitwise OR, so no flag in either is lost.
		return a | b;
	}

	internal static unsafe void delete(void* A_0, void* A_1, br.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, br.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* llh(CBaseQueue* a)
	{
		return (void*)(*(int*)((nint)a + 44));
	}

	internal static unsafe CDedupDBManager* lli(CDedupDBManager* a)
	{
		*(int*)a = llt();
		return a;
	}

	internal static unsafe void llj(CDedupDBManager* a)
	{
	}

	internal static unsafe void delete(void* A_0, void* A_1, bw.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, bw.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe CDedupDBQueue* llr(CDedupDBQueue* a)
	{
		kbm((CBaseQueue*)a);
		return a;
	}

	internal static unsafe void lls(CDedupDBQueue* a)
	{
		kbp((CBaseQueue*)a);
	}

	internal static unsafe CDeleteHandler* lmb(CDeleteHandler* a)
	{
		// A new CUserInfo is made just to copy its dedupAccount flag into the first byte of a.
		CUserInfo cUserInfo = new CUserInfo();
		*(bool*)a = cUserInfo.dedupAccount;
		return a;
	}

	internal static unsafe void lmc(CDeleteHandler* a)
	{
	}

	internal static unsafe int lme(CDeleteHandler* a, ATL.it* strItem)
	{
		// The result is always 0, no matter what lmf does.
		lmf(a, strItem);
		return 0;
	}

	internal static unsafe void delete(void* A_0, void* A_1, fa.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, fa.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void lmp(afa* a)
	{
		qqy((CPtrArray*)a);
	}

	internal static unsafe int lmz(CIBDirWatcher* a, ATL.it* strPath)
	{
		// The path is stored in the string at offset 40 and the result is always 1; nothing here
		// checks that the path exists.
		qmk((ATL.it*)((nint)a + 40), strPath);
		return 1;
	}

	internal static unsafe CIBDirWatchInfo** lna(afa* a, int nIndex)
	{
		// The valid range is 0 up to but not including the count at offset 8; the data pointer is
		// at offset 4. With a count of 3, index 2 gives data + 8, while index 3 or -1 goes to
		// AfxThrowInvalidArgException.
		if (nIndex >= 0 && nIndex < *(int*)((nint)a + 8))
		{
			return (CIBDirWatchInfo**)(nIndex * 4 + *(int*)((nint)a + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe int lnb(afa* a, CIBDirWatchInfo* newElement)
	{
		// Appends by writing at index equal to the current count, and returns that index. An empty
		// array therefore returns 0 for its first element.
		int num = *(int*)((nint)a + 8);
		qqw((CPtrArray*)a, num, newElement);
		return num;
	}

	internal static unsafe int lne(CPtrArray* a, void* newElement)
	{
		int num = *(int*)((nint)a + 8);
		qqw(a, num, newElement);
		return num;
	}

	internal static unsafe void** lnf(CPtrArray* a, int nIndex)
	{
		if (nIndex >= 0 && nIndex < *(int*)((nint)a + 8))
		{
			return (void**)(nIndex * 4 + *(int*)((nint)a + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe void** lng(CPtrArray* a, int nIndex)
	{
		if (nIndex >= 0 && nIndex < *(int*)((nint)a + 8))
		{
			return (void**)(nIndex * 4 + *(int*)((nint)a + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static unsafe void lnh(CPtrArray* a)
	{
		// Hands 0 and -1 to qqx; the array's state afterwards is whatever qqx makes it.
		qqx(a, 0, -1);
	}

	internal static unsafe int lni(CPtrArray* a)
	{
		return *(int*)((nint)a + 8);
	}

	internal static unsafe void delete(void* A_0, void* A_1, eb.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, eb.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void lnm(ISyncDisable* a)
	{
	}

	internal static unsafe void delete(void* A_0, void* A_1, i.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, i.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* lnu(CEmptyFolders* a, uint A_0)
	{
		// lnr always runs. Bit 0 of A_0 decides whether the 24-byte object is also freed.
		lnr(a);
		if (((uint)A_0 & 1u) != 0)
		{
			delete(a, 24);
		}
		return (void*)a;
	}

	internal static unsafe CEmptyFolderThread* loa(CEmptyFolderThread* a)
	{
		return a;
	}

	internal static unsafe void lob(CEmptyFolderThread* a)
	{
	}

	internal static unsafe void delete(void* A_0, void* A_1, dh.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, dh.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void log(CEventListArc* a)
	{
		qmj((ATL.it*)((nint)a + 8));
	}

	internal static unsafe bool lok(CEventListArc* a, CStringArray* strLst)
	{
		// The first word is the item count and offset 4 is a 1-based cursor. A positive count
		// starts the cursor at 1 and hands off to lol; zero or less returns false without touching
		// the cursor.
		if (*(int*)a > 0)
		{
			*(int*)((nint)a + 4) = 1;
			lol(a, strLst);
			return true;
		}
		return false;
	}

	internal static unsafe bool lom(CEventListArc* a, CStringArray* strLst)
	{
		// Keeps calling lol while the cursor is at most the count. Once it runs past the end, the
		// list is reset through lor and false is returned.
		if (*(int*)((nint)a + 4) <= *(int*)a)
		{
			lol(a, strLst);
			return true;
		}
		lor(a);
		return false;
	}

	internal static unsafe int lor(CEventListArc* a)
	{
		*(int*)((nint)a + 4) = -1;
		*(int*)a = 0;
		lop(a);
		return 0;
	}

	internal static unsafe int los(CEventListArc* a)
	{
		return *(int*)a;
	}

	internal static unsafe void delete(void* A_0, void* A_1, fl.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, fl.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe bool lpl(CEventListsContainer* a)
	{
		// Polls the flag at offset 136 once a second, with no time limit, so this can block
		// forever; it returns only true.
		if (*(byte*)((nint)a + 136) == 0)
		{
			do
			{
				Sleep(1000u);
			}
			while (*(byte*)((nint)a + 136) == 0);
		}
		return true;
	}

	internal static unsafe bool lpl(CEventListsContainer* a, uint dwMillisecs)
	{
		// Same poll as the other lpl overload, bounded by dwMillisecs in 1000 ms steps. For
		// dwMillisecs 2500 it sleeps at 1000 and 2000, then stops at 3000, about 2 s in all; below
		// 1000 it does not sleep. The result is true only if the flag is set at the end.
		bool flag = false;
		if (*(byte*)((nint)a + 136) != 0)
		{
			flag = true;
		}
		else
		{
			uint num = 1000u;
			while (num <= dwMillisecs)
			{
				Sleep(1000u);
				uint num2 = num + 1000;
				num = num2;
				if (*(byte*)((nint)a + 136) != 0)
				{
					break;
				}
			}
			bool flag2;
			if (*(byte*)((nint)a + 136) == 0)
			{
				flag2 = flag;
			}
			else
			{
				flag2 = true;
			}
			flag = flag2;
		}
		return flag;
	}

	internal static unsafe bool lpm(CEventListsContainer* a)
	{
		// Blocks until the flag at offset 137 is set, checking once a second; it returns only
		// true.
		if (*(byte*)((nint)a + 137) == 0)
		{
			do
			{
				Sleep(1000u);
			}
			while (*(byte*)((nint)a + 137) == 0);
		}
		return true;
	}

	internal static unsafe bool lpn(CEventListsContainer* a)
	{
		// Blocks until the flag at offset 138 is set, checking once a second.
		if (*(byte*)((nint)a + 138) == 0)
		{
			do
			{
				Sleep(1000u);
			}
			while (*(byte*)((nint)a + 138) == 0);
		}
		return true;
	}

	internal static unsafe bool lpo(CEventListsContainer* a)
	{
		// Checks every 3 s. It returns as soon as any of the flags at offsets 136, 137 or 138 is
		// set, and at once if 138 is already set. The result is always true.
		if (*(byte*)((nint)a + 138) == 0)
		{
			while (*(byte*)((nint)a + 136) == 0 && *(byte*)((nint)a + 137) == 0)
			{
				Sleep(3000u);
				if (*(byte*)((nint)a + 138) != 0)
				{
					break;
				}
			}
		}
		return true;
	}

	internal static unsafe bool lpp(CEventListsContainer* a)
	{
		// Blocks until the flag at offset 139 is set, checking once a second.
		if (*(byte*)((nint)a + 139) == 0)
		{
			do
			{
				Sleep(1000u);
			}
			while (*(byte*)((nint)a + 139) == 0);
		}
		return true;
	}

	internal static unsafe bool lpq(CEventListsContainer* a)
	{
		// Blocks until the flag at offset 140 is set, checking once a second.
		if (*(byte*)((nint)a + 140) == 0)
		{
			do
			{
				Sleep(1000u);
			}
			while (*(byte*)((nint)a + 140) == 0);
		}
		return true;
	}

	internal static unsafe void delete(void* A_0, void* A_1, dt.__clr_placement_new_t A_2)
	{
	}

	internal static unsafe void* @new(uint __unnamed000, void* _Where, dt.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void lqc(CUploadingFolderInfo* a, std.jx* name)
	{
		hyy((std.jx*)((nint)a + 4), name);
	}

	internal static unsafe int lqd(CProgessInfo* a)
	{
		return *(int*)((nint)a + 8);
	}

	internal static unsafe bool lqe(CRestoreController* a)
	{
		return *(byte*)((nint)a + 31) != 0;
	}

	internal static unsafe bool lqf(CBackupProgressInfo* a)
	{
		return *(byte*)((nint)a + 21) != 0;
	}

	internal static unsafe void lqg(CBackupProgressInfo* a, int nProcessID)
	{
		*(int*)((nint)a + 16) = nProcessID;
	}

	internal static unsafe void lrr(CEVSCmdHandler* a)
	{
		lsh(a);
	}

	internal static unsafe void lrs(CEVSCmdHandler* a, ATL.it* failedListFilePath)
	{
		qmk((ATL.it*)((nint)a + 4), failedListFilePath);
	}

	internal static unsafe void lrt(CEVSCmdHandler* a, long count)
	{
		// The count goes in the static eam, not in a, so all handlers share it and lru reads back
		// the latest value set by any of them.
		eam = count;
	}

	internal static unsafe long lru(CEVSCmdHandler* a)
	{
		return eam;
	}

	internal static unsafe void lsj(CEVSCmdHandler* a, ATL.it* strFilePath1)
	{
		// The native string is turned into a managed string before it is passed through lyw to
		// lrv.
		string item = new string(qmu((ATL.jz*)strFilePath1));
		lrv(lyw(item));
	}

	internal static unsafe bool lsp(CEVSCmdHandler* a)
	{
		return true;
	}

	internal static unsafe string lss(CEVSCmdHandler* a, string strOldPath, string strNewPath, string* errorOutput)
	{
		// errorOutput is set to empty before lsl runs, so it holds only what lsl writes.
		string arguments = lyu(strOldPath, strNewPath);
		*(object*)errorOutput = string.Empty;
		return lsl(a, arguments, errorOutput);
	}

	internal static unsafe string lsw(CEVSCmdHandler* a, ATL.it* folderName)
	{
		string relativeNEvPath = lzg(new string(qmu((ATL.jz*)folderName)));
		return lri(a, relativeNEvPath, true, true);
	}

	internal static unsafe bool ltc(CEVSCmdHandler* a, string locRC_ID, string serverRC_ID)
	{
		// "NoFileOrKey", in any case, counts as no local ID at all.
		if (string.Compare(locRC_ID, "NoFileOrKey", true) == 0)
		{
			locRC_ID = string.Empty;
		}
		bool result = true;
		// When the IDs differ, the server ID is saved to the sync settings. The result is false
		// only if a real local ID existed. For example, local "NoFileOrKey" against server "X"
		// saves "X" and returns true, while local "A" against server "B" saves "B" and returns
		// false.
		if (!locRC_ID.Equals(serverRC_ID))
		{
			Sync.UserSettingsReaderWriter.SetConfigurationValue(CUserInfo.SyncAppDataFilePath, Sync.ConfigurationKey.syncReportMachineIDRestoreChanged, serverRC_ID);
			bool flag;
			if (!string.IsNullOrEmpty(locRC_ID))
			{
				flag = false;
			}
			else
			{
				flag = result;
			}
			result = flag;
		}
		return result;
	}

	internal static unsafe void ltx(CEVSCmdHandler* a, string sType, string sFolderPath, std.ww* setFiles, std.ww* setFolders)
	{
		char[] trimChars = new char[1];
		trimChars[0] = '/';
		// Every leading '/' is removed, so "//a/b" becomes "a/b" before lzg runs.
		sFolderPath = sFolderPath.TrimStart(trimChars);

		var result = lri(a, lzg(sFolderPath), true, true);
		lty(a, result, setFiles, setFolders);
	}

	internal static unsafe std.aga* luc(std.aga* a, std.afz* _Right)
	{
		// Moves ownership: _Right is zeroed after its pointer is taken, so only a holds the
		// CDisableSync object afterwards.
		CDisableSync* ptr = (CDisableSync*)(*(int*)_Right);
		*(int*)_Right = 0;
		*(int*)a = (int)ptr;
		return a;
	}
}
