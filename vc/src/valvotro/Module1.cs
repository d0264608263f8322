/*
 * Low-level helpers that work directly on native object layouts at fixed byte offsets. They cover
 * strings whose characters sit either inline or in a separate buffer, views over zero-terminated
 * text, flag-holding data objects, an SSL write loop and a growable array of directory handles.
 * The allocating helpers share one pattern: a size of zero gives null, 4096 bytes or more goes to
 * hrm, and smaller sizes go to @new. The matching frees read a stored base address just below
 * large blocks and add 35 bytes to the size before delete. Handle moves leave -1 in the source
 * slot so only one slot holds a handle, and the handle array closes every handle in its used range
 * before it releases storage.
 */
using System;
using System.Runtime.InteropServices;

namespace valvotro
{
    internal partial class Module1
    {
        /// <summary>
        /// Passes the text held by _Right and its length to jbw on self and returns what jbw
        /// returns. The length comes from offset 16. When the value at offset 20 is 16 or more, the
        /// characters live in a buffer whose pointer sits at offset 0; otherwise they are the first
        /// bytes of _Right itself.
        /// </summary>
        internal static unsafe std.jx* kwf(std.jx* self, std.jx* _Right)
        {
            sbyte* text;
            uint count = (uint)(*(int*)((nint)_Right + 16));
            text = (sbyte*)_Right;
            // Example: a value of 15 keeps text pointing at _Right's own bytes, while 31 loads the
            // stored buffer pointer.
            if ((uint)(*(int*)((nint)_Right + 20)) >= 16u)
            {
                text = *(sbyte**)_Right;
            }
            return jbw(self, text, count);
        }
        /// <summary>
        /// Hands the single character to jzp and returns self so calls can be chained.
        /// </summary>
        internal static unsafe std.jx* kwf(std.jx* self, sbyte _Ch)
        {
            jzp(self, _Ch);
            return self;
        }
        internal static unsafe void kwi(std.adl* self)
        {
        }
        /// <summary>
        /// Puts the object in its empty state: length 0 at offset 16, the value 7 at offset 20 and
        /// a zero first wide character in the inline area. It does not release a separate buffer;
        /// kyd is the variant that frees one first.
        /// </summary>
        internal static unsafe void kwj(std.act* self)
        {
            *(int*)((nint)self + 16) = 0;
            *(int*)((nint)self + 20) = 7;
            *(short*)self = 0;
        }
        /// <summary>
        /// Forwards to krq with the same address viewed as std.act, then returns self.
        /// </summary>
        internal static unsafe std.filesystem.path* krr(std.filesystem.path* self)
        {
            krq((std.act*)self);
            return self;
        }
        /// <summary>
        /// Builds a view over a zero-terminated byte string, with the pointer at offset 0 and the
        /// length at offset 4. The length counts bytes before the first zero, so "abc" gives 3 and
        /// an empty string gives 0; the terminator is never counted.
        /// </summary>
        internal static unsafe std.ir* kwe(std.ir* self, sbyte* _Ntcts)
        {
            *(sbyte**)self = _Ntcts;
            sbyte* end = _Ntcts;
            // This test handles the empty case, because the do-while steps forward once before it
            // checks for the terminator.
            if (*_Ntcts != 0)
            {
                do
                {
                    end += 1;
                }
                while (*end != 0);
            }
            int length = (int)(end - _Ntcts);
            *(int*)((nint)self + 4) = length;
            return self;
        }

        internal static unsafe std.adj* kwn(std.adj* _Arg)
        {
            return _Arg;
        }

        internal static unsafe std.adj* kwp(std.adj* self, std.adj* _Al)
        {
            return self;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal static unsafe std.filesystem.path* krr(std.filesystem.path* self, std.filesystem.path* other)
        {
            // Forwards both addresses to krq, viewed as std.act, then returns self.
            krq((std.act*)self, (std.act*)other);
            return self;
        }
        internal static unsafe std.adj* kws(std.adj* _Arg)
        {
            return _Arg;
        }
        /// <summary>
        /// Reports the largest count this helper allows, int.MaxValue, whatever allocator is
        /// passed.
        /// </summary>
        internal static unsafe uint kwx(std.adj* allocator)
        {
            return 2147483647u;
        }
        internal static unsafe std.adj* kwy(std.adn* self)
        {
            // Returns the same address viewed as std.adj.
            return (std.adj*)self;
        }
        internal static unsafe std.adj* kwz(std.act* self)
        {
            return (std.adj*)self;
        }
        internal static unsafe uint kxa(std.act* self)
        {
            // Returns 2147483646, one below the value kwx returns.
            return 2147483646u;
        }
        /// <summary>
        /// Converts a count of 2-byte characters to a byte size. Counts above int.MaxValue are
        /// handed to hrl before the shift. Example: 10 gives 20.
        /// </summary>
        internal static uint kxb(uint _Count)
        {
            if (_Count > 2147483647u)
            {
                hrl();
            }
            return _Count << 1;
        }
        internal static unsafe char* kxc(std.adj* self, uint _Count)
        {
            if (_Count > 2147483647u)
            {
                hrl();
            }
            // Example: _Count 3000 gives 6000 bytes and takes the hrm path; _Count 100 gives 200
            // bytes and takes @new.
            uint size = _Count << 1;
            void* result;
            if (size == 0u)
            {
                result = null;
            }
            else if (size >= 4096u)
            {
                result = hrm(size);
            }
            else
            {
                result = @new(size);
            }
            return (char*)result;
        }
        /// <summary>
        /// Same allocation as kxc, but the count is read through a pointer; the count itself is not
        /// changed.
        /// </summary>
        internal static unsafe char* kxd(std.adj* _Al, uint* _Count)
        {
            uint size;
            void* result;
            uint count = (uint)(*_Count);
            if (count > 2147483647u)
            {
                hrl();
            }
            size = count << 1;
            if (size == 0u)
            {
                result = null;
            }
            else if (size >= 4096u)
            {
                result = hrm(size);
            }
            else
            {
                result = @new(size);
            }
            return (char*)result;
        }
        /// <summary>
        /// Allocates one character more than *_Capacity, leaving a slot for a terminator, then
        /// restores *_Capacity so the caller sees its original value. Example: capacity 7 becomes 8
        /// while allocating, asks for 16 bytes, and reads 7 again on return. kxz frees with the
        /// same capacity-plus-one size.
        /// </summary>
        internal static unsafe char* kxe(std.adj* _Al, uint* _Capacity)
        {
            *_Capacity = *_Capacity + 1;
            uint size;
            void* result;
            uint capacity = (uint)(*_Capacity);
            // The limit is checked after the increment, so a capacity of exactly int.MaxValue
            // already exceeds it.
            if (capacity > 2147483647u)
            {
                hrl();
            }
            size = capacity << 1;
            if (size == 0u)
            {
                result = null;
            }
            else if (size >= 4096u)
            {
                result = hrm(size);
            }
            else
            {
                result = @new(size);
            }
            *_Capacity = *_Capacity - 1;
            return	(char*)result;
        }
        internal static unsafe char** kxf(char** _Val)
        {
            return _Val;
        }



        internal static unsafe char** kxg(char** _Arg)
        {
            return _Arg;
        }

        internal static unsafe void kxh(char** _Obj, char** source)
        {
            *_Obj = *source;
        }
        internal static unsafe char* kxk(char* _Ptr)
        {
            return _Ptr;
        }
        internal static unsafe uint kxm(std.ih* self)
        {
            // The length stored at offset 4 by kvx, kxs or leb.
            return (uint)(*(int*)((nint)self + 4));
        }
        internal static unsafe char* kxn(std.ih* self)
        {
            // The character pointer stored at offset 0.
            return *(char**)self;
        }
        internal static unsafe std.adj* kxp(std.adj* self)
        {
            return self;
        }
        /// <summary>
        /// Wide counterpart of kwe: counts 2-byte units up to the first zero unit. Subtracting
        /// char* pointers yields characters, not bytes, so L"ab" gives 2.
        /// </summary>
        internal static unsafe std.ih* kvx(std.ih* self, char* _Ntcts)
        {
            *(char**)self = _Ntcts;
            char* end = _Ntcts;
            if (*(short*)_Ntcts != 0)
            {
                do
                {
                    end += 1;
                }
                while (*(short*)end != 0);
            }
            int length = (int)(end - _Ntcts);
            *(int*)((nint)self + 4) = length;
            return self;
        }
        internal static unsafe char* kxr(char** _It)
        {
            return *_It;
        }
        /// <summary>
        /// Same as kvx, but takes the start pointer through one extra level of indirection.
        /// </summary>
        internal static unsafe std.ih* kxs(std.ih* self, char** _Source)
        {

            char* end;
            char* source = *_Source;
            *(char**)self = source;
            end = source;
            if (*(short*)source != 0)
            {
                do
                {
                    end += 1;
                }
                while (*(short*)end != 0);
            }
            int length = (int)(end - source);
            *(int*)((nint)self + 4) = length;
            return self;
        }

        internal static unsafe void kxu(std.adl._Bxty* self)
        {
        }
        internal static unsafe void kxv(std.adl* self)
        {
        }
        internal static unsafe void kxw(std.adn* self)
        {
        }
        /// <summary>
        /// True when the value at offset 20 exceeds 7. That is the case in which kyd frees a
        /// separate buffer and leb reads the characters through the stored pointer instead of the
        /// inline area.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool kxx(std.adl* self)
        {
            return Convert.ToBoolean((((uint)(*(int*)((nint)self + 20))) > 7u) ? 1 : 0);
        }
        internal static unsafe std.adj* qzg(std.adn* self)
        {
            // Returns the same address viewed as std.adj.
            return (std.adj*)self;
        }

        internal static unsafe std.adj* qzh(std.act* self)
        {
            return (std.adj*)self;
        }
        /// <summary>
        /// Releases a character block of _Count*2 bytes, with no terminator slot, unlike kxz. For
        /// blocks of 4096 bytes or more, the 4-byte value just below _Ptr is read as the address of
        /// the underlying block, and the size grows by 35 before delete.
        /// </summary>
        internal static unsafe void kxy(std.adj* self, char* _Ptr, uint _Count)
        {
            uint size = _Count << 1;
            uint container;
            void* block = _Ptr;
            if (size >= 4096u)
            {
                size += 35u;
                container = *(uint*)((nint)_Ptr - 4);
                // The stored address must lie no more than 31 bytes below the 4-byte slot under
                // _Ptr; otherwise _invoke_watson is called instead of adopting it. Example: _Ptr
                // at 0x2040 with 0x2020 stored gives 0x2040 - 0x2020 - 4 = 28, which is accepted.
                if ((nuint)((nint)_Ptr - (int)container - 4) <= 31)
                {
                    block = (void*)container;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }
        /// <summary>
        /// Releases a buffer sized for _Capacity characters plus one, matching kxe. Example:
        /// capacity 7 frees 16 bytes directly, while capacity 2047 computes 4096 bytes, takes the
        /// large-block path and frees 4131.
        /// </summary>
        internal static unsafe void kxz(std.adj* _Al, char* _Old_ptr, uint _Capacity)
        {
            uint size = _Capacity * 2u + 2u;
            uint container;
            void* block = _Old_ptr;
            if (size >= 4096u)
            {
                size += 35u;
                container = *(uint*)((nint)_Old_ptr - 4);
                if ((nuint)((nint)_Old_ptr - (int)container - 4) <= 31)
                {
                    block = (void*)container;
                }
                else
                {
                    _invoke_watson(null, null, null, 0u, 0u);
                }
            }
            delete(block, size);
        }



        internal static unsafe void kya(char** _Obj)
        {
        }
        internal static unsafe void kyb(std.adl._Bxty* self)
        {
        }
        internal static unsafe void kyc(char* _Left, char* _Right)
        {
            *_Left = *_Right;
        }
        /// <summary>
        /// Frees the separate buffer when the value at offset 20 is 8 or more, then resets to the
        /// empty inline state that kwj sets. The capacity has to be read before it is overwritten
        /// with 7, or the buffer would never reach kxz.
        /// </summary>
        internal static unsafe void kyd(std.act* self)
        {
            uint capacity = (uint)(*(int*)((nint)self + 20));
            if (capacity >= 8u)
            {
                kxz((std.adj*)self, *(char**)self, capacity);
            }
            *(int*)((nint)self + 16) = 0;
            *(int*)((nint)self + 20) = 7;
            *(short*)self = 0;
        }
        /// <summary>
        /// Initialises the object through kyn and returns self.
        /// </summary>
        internal static unsafe CalcTransferRate* kyj(CalcTransferRate* self)
        {
            kyn(self);
            return self;
        }
        internal static unsafe void kyk(CalcTransferRate* self)
        {
        }
        /// <summary>
        /// Zeroes the four 8-byte values at offsets 0, 8, 16 and 24, and sets the int at offset 32
        /// to 1 and the int at offset 36 to 10000.
        /// </summary>
        internal static unsafe void kyn(CalcTransferRate* self)
        {
            *(long*)self = 0L;
            *(long*)((nint)self + 8) = 0L;
            *(long*)((nint)self + 16) = 0L;
            *(long*)((nint)self + 24) = 0L;
            *(int*)((nint)self + 32) = 1;
            *(int*)((nint)self + 36) = 10000;
        }
        internal static unsafe void kys(CCirList* self)
        {
            // Passes self to qmo viewed as a CStringArray.
            qmo((CStringArray*)self);
        }
        /// <summary>
        /// Hands the item and status to kzc and returns 1 whatever kzc did.
        /// </summary>
        internal static unsafe int kyu(CCirList* self, ATL.it* strItem, int nstatus)
        {
            kzc(self, strItem, nstatus);
            int result = 1;
            return result;
        }

        internal static unsafe int kyv(CCirList* self, ATL.it* strItem)
        {
            // kzc with status 1; the result is always 1.
            kzc(self, strItem, 1);
            int result = 1;
            return result;
        }

        internal static unsafe int kyw(CCirList* self, ATL.it* strItem)
        {
            // kzc with status 0; the result is always 1.
            kzc(self, strItem, 0);
            int result = 1;
            return result;
        }
        /// <summary>
        /// Blocks the calling thread, sleeping 2000 ms per round, until the byte at offset 24 is
        /// nonzero. The byte is checked only after each sleep, so the wait lasts at least 2 seconds
        /// even when it is already set. The result is always true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool kyy(CCirList* self)
        {
            do
            {
                Sleep(2000u);
            }
            while (*(byte*)((nint)self + 24) == 0);
            return true;
        }
        /// <summary>
        /// True when qna returns nonzero for str1 and the value that qmu yields from str2.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool jdz(ATL.it* str1, ATL.it* str2)
        {
            int result;
            if (qna(str1, qmu((ATL.jz*)str2)) == 0)
            {
                result = 0;
            }
            else
            {
                result = 1;
            }
            return Convert.ToBoolean(result);
        }
        /// <summary>
        /// Replaces element nIndex through qmk. The index must lie from 0 to count-1, where count
        /// is the int at offset 8; any other index, negatives included, goes to
        /// AfxThrowInvalidArgException. Elements are 4-byte slots starting at the address stored at
        /// offset 4, so index 2 addresses that base plus 8.
        /// </summary>
        internal static unsafe void kzd(CStringArray* self, int nIndex, char* newElement)
        {
            if (nIndex >= 0 && nIndex < *(int*)((nint)self + 8))
            {
                qmk(nIndex * 4 + *(int*)((nint)self + 4), newElement);
            }
            else
            {
                AfxThrowInvalidArgException();
            }
        }
        /// <summary>
        /// Same bounds rule and slot addressing as the overload above, for an element passed as
        /// ATL.it*.
        /// </summary>
        internal static unsafe void kzd(CStringArray* self, int nIndex, ATL.it* newElement)
        {
            if (nIndex >= 0 && nIndex < *(int*)((nint)self + 8))
            {
                qmk(nIndex * 4 + *(int*)((nint)self + 4), newElement);
            }
            else
            {
                AfxThrowInvalidArgException();
            }
        }

        /// <summary>
        /// Clears the four flag bytes at offsets 0 to 3 and the int at offset 48; the result is
        /// always 1.
        /// </summary>
        internal static unsafe int kzj(CCommonContainer* self)
        {
            *(sbyte*)self = 0;
            *(sbyte*)((nint)self + 1) = 0;
            *(sbyte*)((nint)self + 2) = 0;
            *(sbyte*)((nint)self + 3) = 0;
            *(int*)((nint)self + 48) = 0;
            int result = 1;
            return result;
        }

        internal static unsafe int kzl(CCommonContainer* self)
        {
            // The int at offset 48 that kzj clears.
            return *(int*)((nint)self + 48);
        }
        /// <summary>
        /// Waits until a flag is set, polling once per second. If byte 0 is already set it returns
        /// at once. Otherwise the loop ends when byte 1, 2 or 3 is set before a sleep, or when byte
        /// 0 is seen set after one. The result is true in every case, and there is no timeout.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool kzq(CCommonContainer* self)
        {
            if (*(byte*)self == 0)
            {
                while (*(byte*)((nint)self + 1) == 0 && *(byte*)((nint)self + 2) == 0 && *(byte*)((nint)self + 3) == 0)
                {
                    Sleep(1000u);
                    if (*(byte*)self != 0)
                    {
                        break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sleeps the full dwMilliSecond once, then reports whether any of the four flag bytes is
        /// set; it does not return early when a flag changes during the sleep.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool kzq(CCommonContainer* self, uint dwMilliSecond)
        {
            bool result = false;
            Sleep(dwMilliSecond);
            if (*(byte*)self != 0 || *(byte*)((nint)self + 1) != 0 || *(byte*)((nint)self + 2) != 0 || *(byte*)((nint)self + 3) != 0)
            {
                result = true;
            }
            return result;
        }
        internal static unsafe void delete(void* block, void* where, aj.__clr_placement_new_t tag)
        {
        }

        internal static unsafe void* @new(uint size, void* _Where, aj.__clr_placement_new_t tag)
        {
            return _Where;
        }
        /// <summary>
        /// This getter and the similar ones below return one byte of the object as a bool, with any
        /// nonzero value counting as true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lab(CCommonData* self)
        {
            return *(byte*)self != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lad(CCommonData* self)
        {
            return *(byte*)((nint)self + 1) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool laf(CCommonData* self)
        {
            return *(byte*)((nint)self + 2) != 0;
        }

        /// <summary>
        /// False only when byte 2 or byte 1 equals exactly 1; other nonzero values still give true,
        /// unlike the plain nonzero tests around it. Example: byte 1 = 2 and byte 2 = 0 gives true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lag(CCommonData* self)
        {
            bool result = true;
            if (*(byte*)((nint)self + 2) == 1 || *(byte*)((nint)self + 1) == 1)
            {
                result = false;
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lai(CCommonData* self)
        {
            return *(byte*)((nint)self + 3) != 0;
        }

        /// <summary>
        /// True when byte 4 or byte 5 equals exactly 1; as with lag, other values do not count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lal(CCommonData* self)
        {
            int result = 0;
            if (*(byte*)((nint)self + 4) == 1 || *(byte*)((nint)self + 5) == 1)
            {
                result = Convert.ToInt32(true);
            }
            return Convert.ToBoolean(result);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lan(CCommonData* self)
        {
            return *(byte*)((nint)self + 6) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lap(CCommonData* self)
        {
            return *(byte*)((nint)self + 7) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool laq(CCommonData* self)
        {
            return *(byte*)((nint)self + 5) != 0;
        }
        /// <summary>
        /// Stores the flag that lau reads back; the result is always 1.
        /// </summary>
        internal static unsafe int lat(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool bStatus)
        {
            *(bool*)((nint)self + 8) = bStatus;
            int result = 1;
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lau(CCommonData* self)
        {
            return *(byte*)((nint)self + 8) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lax(CCommonData* self)
        {
            return *(byte*)((nint)self + 10) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool laz(CCommonData* self)
        {
            return *(byte*)((nint)self + 11) != 0;
        }

        /// <summary>
        /// The 8-byte value at offset 16.
        /// </summary>
        internal static unsafe long lbc(CCommonData* self)
        {
            return *(long*)((nint)self + 16);
        }
        /// <summary>
        /// Stores the watcher pointer at offset 28, which lbe reads back; the object it points to
        /// is neither copied nor freed here.
        /// </summary>
        internal static unsafe int lbd(CCommonData* self, CIBDirWatcher* ptrInput)
        {
            *(CIBDirWatcher**)((nint)self + 28) = ptrInput;
            int result = 1;
            return result;
        }

        internal static unsafe CIBDirWatcher* lbe(CCommonData* self)
        {
            return *(CIBDirWatcher**)((nint)self + 28);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbg(CCommonData* self)
        {
            return *(byte*)((nint)self + 32) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbi(CCommonData* self)
        {
            return *(byte*)((nint)self + 33) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbk(CCommonData* self)
        {
            return *(byte*)((nint)self + 34) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbm(CCommonData* self)
        {
            return *(byte*)((nint)self + 35) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbo(CCommonData* self)
        {
            return *(byte*)((nint)self + 36) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbq(CCommonData* self)
        {
            return *(byte*)((nint)self + 9) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbu(CCommonData* self)
        {
            bool result = *(byte*)((nint)self + 44) != 0;
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lbw(CCommonData* self)
        {
            return *(byte*)((nint)self + 45) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lby(CCommonData* self)
        {
            return *(byte*)((nint)self + 46) != 0;
        }
        /// <summary>
        /// The setters and getters from here to lci pair up on offsets 47 to 51, each setter
        /// writing the byte its getter reads.
        /// </summary>
        internal static unsafe void lbz(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool bFlag)
        {
            *(bool*)((nint)self + 47) = bFlag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lca(CCommonData* self)
        {
            return *(byte*)((nint)self + 47) != 0;
        }
        internal static unsafe void lcb(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool bFlag)
        {
            *(bool*)((nint)self + 48) = bFlag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lcc(CCommonData* self)
        {
            return *(byte*)((nint)self + 48) != 0;
        }
        internal static unsafe void lcd(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool bFlag)
        {
            *(bool*)((nint)self + 49) = bFlag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lce(CCommonData* self)
        {
            return *(byte*)((nint)self + 49) != 0;
        }
        internal static unsafe void lcf(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool bFlag)
        {
            *(bool*)((nint)self + 50) = bFlag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lcg(CCommonData* self)
        {
            return *(byte*)((nint)self + 50) != 0;
        }
        internal static unsafe void lch(CCommonData* self, [MarshalAs(UnmanagedType.U1)] bool status)
        {
            *(bool*)((nint)self + 51) = status;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lci(CCommonData* self)
        {
            return *(byte*)((nint)self + 51) != 0;
        }

        /// <summary>
        /// The 4-byte value at offset 52, just past the flag bytes 47 to 51.
        /// </summary>
        internal static unsafe int lck(CCommonData* self)
        {
            return *(int*)((nint)self + 52);
        }
        /// <summary>
        /// Passes the handle stored at offset 4 to ResetEvent and returns its result unchanged.
        /// </summary>
        internal static unsafe int lcl(CEvent* self)
        {
            return ResetEvent(*(int*)((nint)self + 4));
        }
        /// <summary>
        /// Forwards to CopyFileW. A nonzero bFailIfExists makes the copy fail when the target
        /// already exists.
        /// </summary>
        internal static unsafe int CopyFile(char* lpExistingFileName, char* lpNewFileName, int bFailIfExists)
        {
            return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
        }
        internal static unsafe void delete(void* block, void* where, ex.__clr_placement_new_t tag)
        {
        }

        internal static unsafe void* @new(uint size, void* _Where, ex.__clr_placement_new_t tag)
        {
            return _Where;
        }
        internal static unsafe CContextMenuWorker* ldh(CContextMenuWorker* self)
        {
            // Returns self unchanged; ldi is an empty counterpart.
            return self;
        }

        internal static unsafe void ldi(CContextMenuWorker* self)
        {
        }
        /// <summary>
        /// Zeroes the int at offset 24 and returns self; no other field is set here.
        /// </summary>
        internal static unsafe CSSLSocket* ldl(CSSLSocket* self)
        {
            *(int*)((nint)self + 24) = 0;
            return self;
        }
        /// <summary>
        /// Writes all size bytes of buffer through SSL_write on the handle at offset 12, resuming
        /// after each partial write. Example: size 100 written as 60 and then 40 returns 100. A
        /// call returning 0 or -1 stops the loop and returns GetLastError's value instead of a byte
        /// count. A size of 0 or less writes nothing and returns 0.
        /// </summary>
        internal static unsafe int ldp(CSSLSocket* self, void* buffer, int size)
        {
            int written = 0;
            if (0 < size)
            {
                do
                {
                    // Each call starts at buffer plus the bytes already written and asks for only
                    // the bytes that remain.
                    int count = SSL_write(*(int*)((nint)self + 12), (void*)((nint)buffer + written), size - written);
                    if (count == 0 || count == -1)
                    {
                        return (int)GetLastError();
                    }
                    written = count + written;
                }
                while (written < size);
            }
            return written;
        }

        /// <summary>
        /// Stores the timeout at offset 20.
        /// </summary>
        internal static unsafe void ldq(CSSLSocket* self, int TimeOutPeriod)
        {
            *(int*)((nint)self + 20) = TimeOutPeriod;
        }
        internal static unsafe void delete(void* block, void* where, aw.__clr_placement_new_t tag)
        {
        }

        internal static unsafe void* @new(uint size, void* _Where, aw.__clr_placement_new_t tag)
        {
            return _Where;
        }
        /// <summary>
        /// Stores the status as an int in the first 4 bytes.
        /// </summary>
        internal static unsafe void ldx(CUploadingFolderInfo* self, FolderStatus newStatus)
        {
            *(int*)self = (int)newStatus;
        }

        /// <summary>
        /// Builds a view over _Source's characters without copying them. The length comes from
        /// offset 16. The pointer comes from offset 0 when the value at offset 20 is 8 or more, and
        /// is _Source's own inline area otherwise; the threshold matches kxx and kyd.
        /// </summary>
        internal static unsafe std.ih* leb(std.ih* self, std.act* _Source)
        {
            char* text;
            uint length = (uint)(*(int*)((nint)_Source + 16));
            text = (char*)_Source;
            if ((uint)(*(int*)((nint)_Source + 20)) >= 8u)
            {
                text = *(char**)_Source;
            }
            *(char**)self = text;
            *(int*)((nint)self + 4) = (int)length;
            return self;
        }

        internal static unsafe std.filesystem._Recursive_dir_enum_impl* lef(std.aef* self)
        {
            return *(std.filesystem._Recursive_dir_enum_impl**)self;
        }

        internal static unsafe std.filesystem.directory_entry* leg(std.filesystem.recursive_directory_iterator* self)
        {
            return *(std.filesystem.directory_entry**)self;
        }
        /// <summary>
        /// Inequality test: true when the first 4-byte values differ, so two objects holding the
        /// same stored value compare equal. lei applies it to two recursive_directory_iterator
        /// values.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool leh(std.aef* _Left, std.aef* _Right)
        {
            int result;
            if (*(int*)_Left == *(int*)_Right)
            {
                result = 0;
            }
            else
            {
                result = 1;
            }
            return Convert.ToBoolean(result);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lei(std.filesystem.recursive_directory_iterator* self, std.filesystem.recursive_directory_iterator* _Rhs)
        {
            return leh((std.aef*)self, (std.aef*)_Rhs);
        }

        internal static unsafe std.filesystem._Recursive_dir_enum_impl* lej(std.aeg* self)
        {
            return *(std.filesystem._Recursive_dir_enum_impl**)self;
        }

        internal static unsafe std.filesystem._Recursive_dir_enum_impl* lek(std.aef* self)
        {
            return *(std.filesystem._Recursive_dir_enum_impl**)self;
        }
        /// <summary>
        /// True only when bit 10 of the attribute word at offset 16 is set and the 4-byte tag at
        /// offset 20 equals one of the two fixed values; if either condition fails the result is
        /// false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lel(std.filesystem.directory_entry* self)
        {
            int result = 0;
            if (((*(uint*)((nint)self + 16) >> 10) & 1u) != 0)
            {
                uint tag = *(uint*)((nint)self + 20);

                if (tag == 2684354572u || tag == 2684354563u)
                {
                    result = 1;
                }
            }
            return Convert.ToBoolean(result);
        }
        /// <summary>
        /// True when any bit of _Attrs is present in the attribute word at offset 16; an empty mask
        /// always gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lem(std.filesystem.directory_entry* self, __std_fs_file_attr _Attrs)
        {
            int result;
            if ((*(int*)((nint)self + 16) & (int)(uint)_Attrs) == 0)
            {
                result = 0;
            }
            else
            {
                result = 1;
            }
            return Convert.ToBoolean(result);
        }
        internal static unsafe std.filesystem._Find_file_handle* lep(std.filesystem._Find_file_handle* _Val)
        {
            return _Val;
        }
        /// <summary>
        /// Moves a handle: its value leaves source, which is set to -1, and lands in _Obj, so
        /// afterwards only one slot holds it. Whatever _Obj held before is overwritten without
        /// being closed.
        /// </summary>
        internal static unsafe void leq(std.filesystem._Find_file_handle* _Obj, std.filesystem._Find_file_handle* source)
        {
            __std_fs_dir_handle result = (__std_fs_dir_handle)(*(int*)source);
            *(int*)source = -1;
            *(int*)_Obj = (int)result;
        }

        /// <summary>
        /// Capacity in 4-byte handle slots: the distance from the start at offset 0 to the storage
        /// end at offset 8, divided by 4. Example: 0x1000 to 0x1018 gives 6.
        /// </summary>
        internal static unsafe uint leu(std.aeh* self)
        {
            return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 2);
        }

        /// <summary>
        /// Largest element count, 1073741823, chosen so that the count times 4 still fits in 32
        /// bits.
        /// </summary>
        internal static unsafe uint lev(std.aej* allocator)
        {
            return 1073741823u;
        }

        internal static unsafe std.aej* lew(std.aek* self)
        {
            return (std.aej*)self;
        }

        internal static unsafe std.aej* lex(std.aeh* self)
        {
            return (std.aej*)self;
        }
        internal static unsafe uint ley(std.aeh* self)
        {
            return 1073741823u;
        }

        /// <summary>
        /// Picks a new capacity: the current one plus half of it, or _Newsize when that is larger,
        /// capped at 1073741823 when the half-step would pass the limit. Example: capacity 10 gives
        /// 15, so a request for 12 gets 15 and a request for 20 gets 20.
        /// </summary>
        internal static unsafe uint lez(std.aeh* self, uint _Newsize)
        {

            uint capacity = (uint)(*(int*)((nint)self + 8) - *(int*)self >> 2);
            uint growth = capacity >> 1;
            // The check is written as a subtraction so that it cannot overflow itself.
            if (capacity > 1073741823u - growth)
            {
                return 1073741823u;
            }
            uint geometric = growth + capacity;
            uint result;
            if (geometric >= _Newsize)
            {
                result = geometric;
            }
            else
            {
                result = _Newsize;
            }
            return result;
        }
        internal static unsafe std.filesystem._Find_file_handle* lfa(std.aej* self, uint _Count)
        {
            if (_Count > 1073741823u)
            {
                hrl();
            }
            uint size = _Count << 2;
            void* result;
            if (size == 0u)
            {
                result = null;
            }
            else if (size >= 4096u)
            {
                result = hrm(size);
            }
            else
            {
                result = @new(size);
            }
            return (std.filesystem._Find_file_handle*)result;
        }

        /// <summary>
        /// Same as lfa, but reads the count through a pointer.
        /// </summary>
        internal static unsafe std.filesystem._Find_file_handle* lfb(std.aej* _Al, uint* _Count)
        {
            uint size;
            void* result;
            uint count = (uint)(*_Count);
            if (count > 1073741823u)
            {
                hrl();
            }
            size = count << 2;
            if (size == 0u)
            {
                result = null;
            }
            else if (size >= 4096u)
            {
                result = hrm(size);
            }
            else
            {
                result = @new(size);
            }
            return (std.filesystem._Find_file_handle*)result;
        }
        /// <summary>
        /// Cleans up a partly built handle array. When the block pointer at offset 4 is non-null,
        /// it closes every handle from the address at offset 12 up to the address at offset 16,
        /// then frees the block. A null block means nothing was allocated, so nothing is done.
        /// </summary>
        internal static unsafe void lfc(std.aeh._Reallocation_guard* self)
        {
            uint container;
            uint size;
            void* block;

            if (*(int*)((nint)self + 4) != 0)
            {
                std.filesystem._Find_file_handle* last = *(std.filesystem._Find_file_handle**)((nint)self + 16);
                std.filesystem._Find_file_handle* current = *(std.filesystem._Find_file_handle**)((nint)self + 12);
                if (current != last)
                {
                    do
                    {
                        __std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)current));
                        current = (std.filesystem._Find_file_handle*)((nint)current + 4);
                    }
                    while (current != last);
                }
                // The byte size is the slot count at offset 8 times 4, and it then goes through
                // the same large-block check as kxy.
                size = (uint)(*(int*)((nint)self + 8) << 2);
                block = *(void**)((nint)self + 4);
                if (size >= 4096u)
                {
                    size = size + 35u;
                    container = *(uint*)((nint)block - 4);
                    if ((nuint)((nint)block - (int)container - 4) <= 31)
                    {
                        block = (void*)container;
                    }
                    else
                    {

                        _invoke_watson(null, null, null, 0u, 0u);
                    }
                }
                delete(block, size);
            }
        }
        internal static unsafe std.filesystem._Find_file_handle* lfd(std.filesystem._Find_file_handle** _It)
        {
            void* result = *_It;
            return (std.filesystem._Find_file_handle*)result;
        }
        /// <summary>
        /// Starts an empty range, with first and last both at _Dest, and keeps the allocator at
        /// offset 8.
        /// </summary>
        internal static unsafe std.ael* lfe(std.ael* self, std.filesystem._Find_file_handle* _Dest, std.aej* _Al_)
        {
            *(std.filesystem._Find_file_handle**)self = _Dest;
            *(std.filesystem._Find_file_handle**)((nint)self + 4) = _Dest;
            *(std.aej**)((nint)self + 8) = _Al_;
            return self;
        }

        /// <summary>
        /// Closes each handle from first up to last; an empty range closes none.
        /// </summary>
        internal static unsafe void lff(std.ael* self)
        {
            std.filesystem._Find_file_handle* first = *(std.filesystem._Find_file_handle**)self;
            std.filesystem._Find_file_handle* last = *(std.filesystem._Find_file_handle**)((nint)self + 4);
            if (first != last)
            {
                do
                {
                    __std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)first));
                    first = (std.filesystem._Find_file_handle*)((nint)first + 4);
                }
                while (first != last);
            }
        }
        /// <summary>
        /// Same move as leq, into the slot at _Ptr.
        /// </summary>
        internal static unsafe void lfg(std.aej* allocator, std.filesystem._Find_file_handle* _Ptr, std.filesystem._Find_file_handle* source)
        {
            __std_fs_dir_handle result = (__std_fs_dir_handle)(*(int*)source);
            *(int*)source = -1;
            *(int*)_Ptr = (int)result;
        }

        /// <summary>
        /// Sets first to last and returns that address. After this, lff sees an empty range and
        /// closes nothing, so the handles already placed stay open.
        /// </summary>
        internal static unsafe std.filesystem._Find_file_handle* lfi(std.ael* self)
        {
            std.filesystem._Find_file_handle* result = *(std.filesystem._Find_file_handle**)((nint)self + 4);
            *(std.filesystem._Find_file_handle**)self = result;
            return result;
        }
        /// <summary>
        /// Replaces the array's storage. It closes every handle in the old used range, frees the
        /// old block sized by its full capacity, then sets the start to _Newvec, the used end to
        /// _Newsize slots and the storage end to _Newcapacity slots. Example: _Newvec 0x3000 with
        /// size 3 and capacity 6 gives ends at 0x300C and 0x3018.
        /// </summary>
        internal static unsafe void lfk(std.aeh* self, std.filesystem._Find_file_handle* _Newvec, uint _Newsize, uint _Newcapacity)
        {
            uint size;
            void* block;
            uint container;
            std.filesystem._Find_file_handle* last;

            uint first = (uint)(*(int*)self);
            // A zero start means no storage exists yet, so nothing is closed or freed before the
            // new pointers are stored.
            if (first != 0u)
            {
                last = *(std.filesystem._Find_file_handle**)((nint)self + 4);
                std.filesystem._Find_file_handle* current = (std.filesystem._Find_file_handle*)first;
                if (current != last)
                {
                    do
                    {
                        __std_fs_directory_iterator_close((__std_fs_dir_handle)(*(int*)current));
                        current = (std.filesystem._Find_file_handle*)((nint)current + 4);
                    }
                    while (current != last);
                }
                uint start = (uint)(*(int*)self);
                // The byte size from the start to the storage end, kept a multiple of 4.
                size = (uint)((int)((uint)(*(int*)((nint)self + 8)) - start) >> 2 << 2);
                block = (void*)start;
                if (size >= 4096u)
                {
                    size = size + 35u;
                    container = *(uint*)((nint)block - 4);
                    if ((nuint)((nint)block - (int)container - 4) <= 31)
                    {
                        block = (void*)container;
                    }
                    else
                    {
                        _invoke_watson(null, null, null, 0u, 0u);
                    }
                }
                delete(block, size);
            }
            *(std.filesystem._Find_file_handle**)self = _Newvec;
            *(int*)((nint)self + 4) = (int)((int)_Newsize * 4 + (nint)_Newvec);
            *(int*)((nint)self + 8) = (int)((int)_Newcapacity * 4 + (nint)_Newvec);
        }

        internal static unsafe std.filesystem._Find_file_handle* lfm(std.filesystem._Find_file_handle* _Arg)
        {
            return _Arg;
        }

        internal static unsafe void lfo(std.aeh* self, std.filesystem._Find_file_handle* _Val)
        {
            // Forwards to lfn.
            lfn(self, _Val);
        }

        /// <summary>
        /// Advances the directory handle at offset 56 into _Data. A nonzero error is returned at
        /// once; otherwise the result of kny on the same handle and data is returned.
        /// </summary>
        internal static unsafe __std_win_error lfp(std.filesystem._Recursive_dir_enum_impl* self, __std_fs_find_data* _Data)
        {
            __std_win_error error = __std_fs_directory_iterator_advance((__std_fs_dir_handle)(*(int*)((nint)self + 56)), _Data);
            if ((uint)error != 0u)
            {
                return error;
            }
            return kny((__std_fs_dir_handle)(*(int*)((nint)self + 56)), _Data);
        }
        /// <summary>
        /// True when the start and the used end coincide, that is, when no handles are held.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool lfq(std.aeh* self)
        {
            return Convert.ToBoolean((*(int*)self == *(int*)((nint)self + 4)) ? 1 : 0);
        }

        /// <summary>
        /// Exchange: stores the new handle value and returns the one it replaced.
        /// </summary>
        internal static unsafe __std_fs_dir_handle lfr(__std_fs_dir_handle* _Val, __std_fs_dir_handle* _New_val)
        {
            int previous = *(int*)_Val;
            *(int*)_Val = *(int*)_New_val;
            return (__std_fs_dir_handle)previous;
        }
    }
}
