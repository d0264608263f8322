/*
 * Helpers behind 32-bit native containers, with every pointer stored and read as a 4-byte int at
 * fixed offsets. Backout guards record a start and an end over raw storage: the destroy routines
 * walk from start to end, and the release routines copy end into start so that walk does nothing.
 * List nodes keep next at offset 0 and prev at offset 4, and spans of them are spliced. Node
 * arrays are allocated and freed by count, and both calls need the same count. Keys are hashed
 * with 32-bit FNV-1a and masked to a bucket. A tree with a self-linked sentinel head is cleared
 * node by node, and a few field accessors serve progress, event and lock objects.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Releases the guard: copies the end word at offset 4 into the start word and returns it, so
    /// start equals end and no element stays owned by the guard.
    /// </summary>
    internal static unsafe std.qs* ixc(std.vf* _This) {
        int _Last = *(int*) ((nint) _This + 4);
        *(int*) _This = _Last;
        return (std.qs*) _Last;
    }

    /// <summary>
    /// Destroys nothing, so releasing this guard has no effect on the element range.
    /// </summary>
    internal static unsafe void ixd(std.vf* _This) { }

    /// <summary>
    /// Starts the guard with an empty range: start and end both point at _Dest.
    /// </summary>
    internal static unsafe std.vf* ixe(std.vf* _This, std.qs* _Dest) {
        *(int*) _This = (int) _Dest;
        *(int*) ((nint) _This + 4) = (int) _Dest;
        return _This;
    }

    /// <summary>
    /// Release for the WorkerMetrics guard; after this ixg's loop runs zero times because start
    /// equals end.
    /// </summary>
    internal static unsafe WorkerMetrics* ixf(std.ve* _This) {
        int _Last = *(int*) ((nint) _This + 4);
        *(int*) _This = _Last;
        return (WorkerMetrics*) _Last;
    }

    /// <summary>
    /// Destroys each 64-byte WorkerMetrics in the half-open range from the start word to the end
    /// word. Only the member at offset 56 is torn down, via ima. Example: start 0x1000 and end
    /// 0x1080 visit 0x1000 and 0x1040, calling ima on 0x1038 and 0x1078.
    /// </summary>
    internal static unsafe void ixg(std.ve* _This) {
        WorkerMetrics* _First;
        WorkerMetrics* _Last = (WorkerMetrics*) *(int*) ((nint) _This + 4);
        for (_First = (WorkerMetrics*) *(int*) _This; (nint) _First != (nint) _Last; _First = (WorkerMetrics*) ((nint) _First + 64))
        {
            ima((std.qx*) ((nint) _First + 56));
        }
    }

    /// <summary>
    /// Empty WorkerMetrics guard at _Dest. The allocator pointer goes at offset 8 so the guard
    /// keeps all three words a caller may need.
    /// </summary>
    internal static unsafe std.ve* ixh(std.ve* _This, WorkerMetrics* _Dest, std.sy* _Al_) {
        *(int*) _This = (int) _Dest;
        *(int*) ((nint) _This + 4) = (int) _Dest;
        *(int*) ((nint) _This + 8) = (int) _Al_;
        return _This;
    }

    /// <summary>
    /// Release for the 4-byte element guard: start takes the end value, so ixj destroys nothing
    /// afterwards.
    /// </summary>
    internal static unsafe std.rg* ixi(std.vd* _This) {
        int _Last = *(int*) ((nint) _This + 4);
        *(int*) _This = _Last;
        return (std.rg*) _Last;
    }

    /// <summary>
    /// Steps 4 bytes at a time from start to end and calls iio on each element. An empty range,
    /// where start equals end, calls nothing.
    /// </summary>
    internal static unsafe void ixj(std.vd* _This) {
        std.rg* _First;
        std.rg* _Last = (std.rg*) *(int*) ((nint) _This + 4);
        for (_First = (std.rg*) *(int*) _This; (nint) _First != (nint) _Last; _First = (std.rg*) ((nint) _First + 4))
        {
            iio(_First);
        }
    }

    internal static unsafe std.vd* ixk(std.vd* _This, std.rg* _Dest, std.ss* _Al_) {
        *(int*) _This = (int) _Dest;
        *(int*) ((nint) _This + 4) = (int) _Dest;
        *(int*) ((nint) _This + 8) = (int) _Al_;
        return _This;
    }

    /// <summary>
    /// Release for the thread guard; start is set to end and returned.
    /// </summary>
    internal static unsafe std.thread* ixl(std.vb* _This) {
        int _Last = *(int*) ((nint) _This + 4);
        *(int*) _This = _Last;
        return (std.thread*) _Last;
    }

    /// <summary>
    /// Walks 8-byte thread elements and calls terminate as soon as one has a nonzero word at offset
    /// 4. The break stops the walk at that first element. Elements whose second word is zero are
    /// passed over without any call.
    /// </summary>
    internal static unsafe void ixm(std.vb* _This) {
        std.thread* _First;
        std.thread* _Last = (std.thread*) *(int*) ((nint) _This + 4);
        for (_First = (std.thread*) *(int*) _This; (nint) _First != (nint) _Last; _First = (std.thread*) ((nint) _First + 8))
        {
            if (*(int*) ((nint) _First + 4) != 0)
            {
                terminate();
                break;
            }
        }
    }

    /// <summary>
    /// Thread guard over _Dest with an empty range, and the allocator stored at offset 8.
    /// </summary>
    internal static unsafe std.vb* ixn(std.vb* _This, std.thread* _Dest, std.sq* _Al_) {
        *(int*) _This = (int) _Dest;
        *(int*) ((nint) _This + 4) = (int) _Dest;
        *(int*) ((nint) _This + 8) = (int) _Al_;
        return _This;
    }

    /// <summary>
    /// Zeroes three consecutive words, leaving start, end and capacity all null.
    /// </summary>
    internal static unsafe std.vh* ixo(std.vh* _This) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        *(int*) ((nint) _This + 8) = 0;
        return _This;
    }

    /// <summary>
    /// Returns a fixed element limit that does not depend on the object's state.
    /// </summary>
    internal static unsafe uint ixp(std.rh* _This) {
        return 1073741823U;
    }

    /// <summary>
    /// Guard teardown: the first word is read as a target and passed to jal only when nonzero. A
    /// guard whose word has been zeroed skips the call entirely.
    /// </summary>
    internal static unsafe void ixq(std.rb._Clear_guard* _This) {
        uint _Newsize;
        _Newsize = (uint) *(int*) _This;
        if (_Newsize != 0)
        {
            jal(_Newsize);
        }
    }

    /// <summary>
    /// Arms the guard by storing the target pointer; ixq later acts on this word.
    /// </summary>
    internal static unsafe std.rb._Clear_guard* ixr(std.rb._Clear_guard* _This, std.rb* _Target_) {
        *(int*) _This = (int) _Target_;
        return _This;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ixs(std.uf* _This, std.uf* _Right) {
        return *(int*) _This != *(int*) _Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ixt(std.uf* _This, std.uf* _Right) {
        return *(int*) _This == *(int*) _Right;
    }

    /// <summary>
    /// Returns the address 8 bytes into the current node, just past its next and prev links, where
    /// the stored value begins.
    /// </summary>
    internal static unsafe std.rk* ixw(std.uf* _This) {
        return (std.rk*) (*(int*) _This + 8);
    }

    internal static unsafe std.rk* ixy(std.qs* _This) {
        return (std.rk*) (*(int*) _This + 8);
    }

    /// <summary>
    /// Splices the nodes of the half-open span [_First, _Last) so they sit just before _Before in a
    /// circular doubly linked list. Next is at offset 0 and prev at offset 4. The span must be
    /// non-empty and must not contain _Before. First the three next links are rewritten, then the
    /// three prev links, using the prev values saved beforehand. Returns _Last, which is now the
    /// node after the moved span's original position.
    /// </summary>
    internal static unsafe std.sl* ixz(std.sl* _Before, std.sl* _First, std.sl* _Last) {
        std.sl* _Tmp3;
        std.sl* _Tmp2;
        std.sl* _Tmp1;
        _Tmp1 = (std.sl*) *(int*) ((nint) _First + 4);
        *(int*) _Tmp1 = (int) _Last;
        _Tmp2 = (std.sl*) *(int*) ((nint) _Last + 4);
        *(int*) _Tmp2 = (int) _Before;
        _Tmp3 = (std.sl*) *(int*) ((nint) _Before + 4);
        *(int*) _Tmp3 = (int) _First;
        *(int*) ((nint) _Before + 4) = (int) _Tmp2;
        *(int*) ((nint) _Last + 4) = (int) _Tmp1;
        *(int*) ((nint) _First + 4) = (int) _Tmp3;
        return _Last;
    }

    /// <summary>
    /// Zeroes two words, giving an empty pair.
    /// </summary>
    internal static unsafe std.ti* iya(std.ti* _This) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        return _This;
    }

    /// <summary>
    /// Fixed node-count limit: 268435455 nodes of 16 bytes each is 4294967280 bytes, which still
    /// fits in 32 bits.
    /// </summary>
    internal static unsafe uint iyb(std.tq* _Al) {
        return 268435455U;
    }

    internal static unsafe std.sl* iyc(std.tq* _This, uint _Count) {
        void* _Ptr;
        if (_Count > 268435455U)
        {
            hrl();
        }

        uint _Floor4;
        _Floor4 = _Count * 16;
        if (_Floor4 == 0)
        {
            _Ptr = null;
        }
        else if (_Floor4 >= 4096)
        {
            _Ptr = hrm(_Floor4);
        }
        else
        {
            _Ptr = @new(_Floor4);
        }

        return (std.sl*) _Ptr;
    }

    /// <summary>
    /// Frees storage from iyc and must get the same count so the size class matches. For 4096 bytes
    /// or more, the word just below _Ptr holds the real block address. The gap, less 4, must be at
    /// most 31; because it is unsigned, a block above _Ptr also fails. The real block is then freed
    /// with 35 extra bytes. Example: block 0x2000 and _Ptr 0x2020 give gap 0x20, and 0x20 - 4 = 28
    /// passes. A failed check calls _invoke_watson.
    /// </summary>
    internal static unsafe void iyd(std.tq* _This, std.sl* _Ptr, uint _Count) {
        uint _Floor3;
        uint _Bytes;
        _Floor3 = _Count * 16;
        _Bytes = _Floor3;
        void* _Plain;
        _Plain = _Ptr;
        if (_Floor3 >= 4096)
        {
            _Bytes = _Floor3 + 35;
            uint _Offset;
            _Offset = (uint) *(int*) ((nint) _Ptr - 4);
            if ((nuint) ((nint) _Ptr - (nint) _Offset - 4) <= 31)
            {
                _Plain = (void*) _Offset;
            }
            else
            {
                _invoke_watson(null, null, null, 0, 0);
            }
        }

        delete(_Plain, _Bytes);
    }

    /// <summary>
    /// Reinterprets the object as its allocator view; the address is unchanged.
    /// </summary>
    internal static unsafe std.tq* qxm(std.rl* _This) {
        return (std.tq*) _This;
    }

    internal static unsafe std.vi* iye(std.ur* _This) {
        return (std.vi*) _This;
    }

    /// <summary>
    /// Exposes the float stored at the object's start, which iyf divides by.
    /// </summary>
    internal static unsafe float* qxn(std.rb* _This) {
        return (float*) _This;
    }

    /// <summary>
    /// Divides the element count by the float at offset 0 and rounds up. Example: 10 elements with
    /// 0.75 give ceil(13.33) = 14. A float of zero gives infinity before the cast.
    /// </summary>
    internal static unsafe uint iyf(std.rb* _This, uint _For_size) {
        float _Floor;
        _Floor = *(float*) _This;
        return (uint) ceilf(_For_size / _Floor);
    }

    /// <summary>
    /// Picks a bucket by ANDing the key's FNV-1a hash with the mask word at offset 24. Example:
    /// hash 0x1235 and mask 7 give bucket 5. The mask only spreads keys evenly when the bucket
    /// count is a power of two.
    /// </summary>
    internal static unsafe uint iyg(std.rb* _This, uint* _Keyval) {
        uint _Floor;
        _Floor = iwy(_Keyval);
        return (uint) *(int*) ((nint) _This + 24) & _Floor;
    }

    /// <summary>
    /// Writes the word at offset 4 into _Out as an iterator and returns _Out.
    /// </summary>
    internal static unsafe std.qs* iyh(std.rb* _This, std.qs* _Out) {
        *(int*) _Out = *(int*) ((nint) _This + 4);
        return _Out;
    }

    /// <summary>
    /// Zeroes three words, leaving start, end and capacity null.
    /// </summary>
    internal static unsafe std.vj* iyj(std.vj* _This) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        *(int*) ((nint) _This + 8) = 0;
        return _This;
    }

    internal static unsafe uint iyk(std.rm* _This) {
        return 1073741823U;
    }

    /// <summary>
    /// Same teardown as ixq for the other table type: jao runs only for a nonzero target word.
    /// </summary>
    internal static unsafe void iyl(std.qz._Clear_guard* _This) {
        uint _Newsize;
        _Newsize = (uint) *(int*) _This;
        if (_Newsize != 0)
        {
            jao(_Newsize);
        }
    }

    /// <summary>
    /// Arms the guard with the target pointer.
    /// </summary>
    internal static unsafe std.qz._Clear_guard* iym(std.qz._Clear_guard* _This, std.qz* _Target_) {
        *(int*) _This = (int) _Target_;
        return _This;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool iyn(std.uk* _This, std.uk* _Right) {
        return *(int*) _This != *(int*) _Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool iyo(std.uk* _This, std.uk* _Right) {
        return *(int*) _This == *(int*) _Right;
    }

    /// <summary>
    /// Value address inside the current node, 8 bytes past the two links.
    /// </summary>
    internal static unsafe std.rp* iyr(std.uk* _This) {
        return (std.rp*) (*(int*) _This + 8);
    }

    internal static unsafe std.rp* iyt(std.qt* _This) {
        return (std.rp*) (*(int*) _This + 8);
    }

    /// <summary>
    /// Same splice as ixz for this node type. Moves [_First, _Last) before _Before, which must lie
    /// outside the span, and returns _Last.
    /// </summary>
    internal static unsafe std.sm* iyu(std.sm* _Before, std.sm* _First, std.sm* _Last) {
        std.sm* _Tmp3;
        std.sm* _Tmp2;
        std.sm* _Tmp1;
        _Tmp1 = (std.sm*) *(int*) ((nint) _First + 4);
        *(int*) _Tmp1 = (int) _Last;
        _Tmp2 = (std.sm*) *(int*) ((nint) _Last + 4);
        *(int*) _Tmp2 = (int) _Before;
        _Tmp3 = (std.sm*) *(int*) ((nint) _Before + 4);
        *(int*) _Tmp3 = (int) _First;
        *(int*) ((nint) _Before + 4) = (int) _Tmp2;
        *(int*) ((nint) _Last + 4) = (int) _Tmp1;
        *(int*) ((nint) _First + 4) = (int) _Tmp3;
        return _Last;
    }

    /// <summary>
    /// Zeroes two words.
    /// </summary>
    internal static unsafe std.tj* iyv(std.tj* _This) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        return _This;
    }

    internal static unsafe uint iyw(std.tu* _Al) {
        return 268435455U;
    }

    internal static unsafe std.sm* iyx(std.tu* _This, uint _Count) {
        void* _Ptr;
        if (_Count > 268435455U)
        {
            hrl();
        }

        uint _Floor4;
        _Floor4 = _Count * 16;
        if (_Floor4 == 0)
        {
            _Ptr = null;
        }
        else if (_Floor4 >= 4096)
        {
            _Ptr = hrm(_Floor4);
        }
        else
        {
            _Ptr = @new(_Floor4);
        }

        return (std.sm*) _Ptr;
    }

    /// <summary>
    /// Counterpart of iyx with the same large-block check: the word below _Ptr must point at most
    /// 35 bytes below _Ptr, and the real block is freed with 35 extra bytes. The count must match
    /// the allocation.
    /// </summary>
    internal static unsafe void iyy(std.tu* _This, std.sm* _Ptr, uint _Count) {
        uint _Floor3;
        uint _Bytes;
        _Floor3 = _Count * 16;
        _Bytes = _Floor3;
        void* _Plain;
        _Plain = _Ptr;
        if (_Floor3 >= 4096)
        {
            _Bytes = _Floor3 + 35;
            uint _Offset;
            _Offset = (uint) *(int*) ((nint) _Ptr - 4);
            if ((nuint) ((nint) _Ptr - (nint) _Offset - 4) <= 31)
            {
                _Plain = (void*) _Offset;
            }
            else
            {
                _invoke_watson(null, null, null, 0, 0);
            }
        }

        delete(_Plain, _Bytes);
    }

    internal static unsafe std.tu* qxp(std.rq* _This) {
        return (std.tu*) _This;
    }

    internal static unsafe std.vk* iyz(std.us* _This) {
        return (std.vk*) _This;
    }

    /// <summary>
    /// Float at offset 0, the divisor used by iza.
    /// </summary>
    internal static unsafe float* qxq(std.qz* _This) {
        return (float*) _This;
    }

    /// <summary>
    /// Element count divided by the float at offset 0, rounded up; 7 elements with 2.0 gives 4.
    /// </summary>
    internal static unsafe uint iza(std.qz* _This, uint _For_size) {
        float _Floor;
        _Floor = *(float*) _This;
        return (uint) ceilf(_For_size / _Floor);
    }

    /// <summary>
    /// Bucket index: the FNV-1a hash of the int key ANDed with the mask at offset 24.
    /// </summary>
    internal static unsafe uint izb(std.qz* _This, int* _Keyval) {
        uint _Floor;
        _Floor = jbr(_Keyval);
        return (uint) *(int*) ((nint) _This + 24) & _Floor;
    }

    /// <summary>
    /// Copies the word at offset 4 into _Out.
    /// </summary>
    internal static unsafe std.qt* izc(std.qz* _This, std.qt* _Out) {
        *(int*) _Out = *(int*) ((nint) _This + 4);
        return _Out;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ize(std.vi* _This, uint* _Left, uint* _Right) {
        return *(int*) _Left == *(int*) _Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool izf(std.vk* _This, int* _Left, int* _Right) {
        return *_Left == *_Right;
    }

    /// <summary>
    /// Count limit for 8-byte elements: 536870911 times 8 is 4294967288, still within 32 bits.
    /// </summary>
    internal static unsafe uint izg(std.sq* _Al) {
        return 536870911U;
    }

    internal static unsafe std.sq* qxi(std.rt* _This) {
        return (std.sq*) _This;
    }

    /// <summary>
    /// Capacity in elements: the word at offset 8 minus the start word, divided by 8. Example:
    /// start 0x1000 and offset 8 holding 0x1040 give 8.
    /// </summary>
    internal static unsafe uint izh(std.rt* _This) {
        return (uint) (((nint) (*(int*) ((nint) _This + 8)) - *(int*) _This) / 8);
    }

    internal static unsafe std.thread* izi(std.sq* _This, uint _Count) {
        void* _Ptr;
        if (_Count > 536870911U)
        {
            hrl();
        }

        uint _Floor6;
        _Floor6 = _Count * 8;
        if (_Floor6 == 0)
        {
            _Ptr = null;
        }
        else if (_Floor6 >= 4096)
        {
            _Ptr = hrm(_Floor6);
        }
        else
        {
            _Ptr = @new(_Floor6);
        }

        return (std.thread*) _Ptr;
    }

    /// <summary>
    /// Count limit for 4-byte elements; 1073741823 times 4 is 4294967292.
    /// </summary>
    internal static unsafe uint izj(std.ss* _Al) {
        return 1073741823U;
    }

    internal static unsafe std.ss* qxj(std.ru* _This) {
        return (std.ss*) _This;
    }

    /// <summary>
    /// Capacity in 4-byte elements: (offset 8 minus start) / 4.
    /// </summary>
    internal static unsafe uint izk(std.ru* _This) {
        return (uint) (((nint) (*(int*) ((nint) _This + 8)) - *(int*) _This) / 4);
    }

    internal static unsafe std.rg* izl(std.ss* _This, uint _Count) {
        void* _Ptr;
        if (_Count > 1073741823U)
        {
            hrl();
        }

        uint _Floor6;
        _Floor6 = _Count * 4;
        if (_Floor6 == 0)
        {
            _Ptr = null;
        }
        else if (_Floor6 >= 4096)
        {
            _Ptr = hrm(_Floor6);
        }
        else
        {
            _Ptr = @new(_Floor6);
        }

        return (std.rg*) _Ptr;
    }

    /// <summary>
    /// Count limit for 64-byte WorkerMetrics: 67108863 times 64 is 4294967232.
    /// </summary>
    internal static unsafe uint izm(std.sy* _Al) {
        return 67108863U;
    }

    internal static unsafe std.sy* qxk(std.sb* _This) {
        return (std.sy*) _This;
    }

    /// <summary>
    /// Capacity in 64-byte elements; for example, a span of 0x200 bytes holds 8.
    /// </summary>
    internal static unsafe uint izn(std.sb* _This) {
        return (uint) (((nint) (*(int*) ((nint) _This + 8)) - *(int*) _This) / 64);
    }

    internal static unsafe WorkerMetrics* izo(std.sy* _This, uint _Count) {
        void* _Ptr;
        if (_Count > 67108863U)
        {
            hrl();
        }

        uint _Floor6;
        _Floor6 = _Count * 64;
        if (_Floor6 == 0)
        {
            _Ptr = null;
        }
        else if (_Floor6 >= 4096)
        {
            _Ptr = hrm(_Floor6);
        }
        else
        {
            _Ptr = @new(_Floor6);
        }

        return (WorkerMetrics*) _Ptr;
    }

    internal static unsafe std.tf* izp(std.tf* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Builds a one-word holder from the WorkerControl pointer; the empty tag and _Val1 carry no
    /// data.
    /// </summary>
    internal static unsafe std.te* izq(std.te* _This, std._One_then_variadic_args_t __unnamed000, std.tf* _Val1, WorkerControl** _Val2) {
        *(int*) _This = *(int*) _Val2;
        return _This;
    }

    /// <summary>
    /// Stores the int argument at offset 0 and the controller pointer at offset 4.
    /// </summary>
    internal static unsafe std.vl* izr(std.vl* _This, std._Exact_args_t __unnamed000, BackupEngineController** _This_arg, int* _Arg) {
        *(int*) _This = *_Arg;
        *(int*) ((nint) _This + 4) = *(int*) _This_arg;
        return _This;
    }

    internal static unsafe std.uc** izt(std.uc** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the address of the argument, not its value, so the argument must outlive the holder.
    /// </summary>
    internal static unsafe std.vn* izu(std.vn* _This, uint* _Arg) {
        *(int*) _This = (int) _Arg;
        return _This;
    }

    /// <summary>
    /// Reads back the pointer that izu stored.
    /// </summary>
    internal static unsafe uint* izw(std.to* _Tuple) {
        return (uint*) *(int*) _Tuple;
    }

    internal static unsafe std.vo* izx(std.vo* _This, int* _Arg) {
        *(int*) _This = (int) _Arg;
        return _This;
    }

    /// <summary>
    /// Reads back the pointer that izx stored.
    /// </summary>
    internal static unsafe int* izz(std.ts* _Tuple) {
        return (int*) *(int*) _Tuple;
    }

    internal static unsafe WorkerMetrics* jaa(WorkerMetrics* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Copies or moves _Src into the slot at _Ptr through qwy; the allocator argument is ignored.
    /// </summary>
    internal static unsafe void jab(std.sy* __unnamed000, WorkerMetrics* _Ptr, WorkerMetrics* _Src) {
        qwy(_Ptr, _Src);
    }

    internal static unsafe std.qs* jac(std.qs* _Arg) {
        return _Arg;
    }

    internal static unsafe std.qt* jae(std.qt* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// One FNV-1a round per byte of the 4-byte key, lowest address first: each step XORs in a byte,
    /// then multiplies by the FNV prime, wrapping at 32 bits. _Val is the running hash the bytes
    /// are folded into.
    /// </summary>
    internal static unsafe uint jag(uint _Val, uint* _Keyval) {
        return
               (
                   (
                       (
                           (
                               *((byte*) _Keyval) ^ _Val
                           ) * 16777619U ^ *((byte*) _Keyval + 1)
                       ) * 16777619U ^ *((byte*) _Keyval + 2)
                   ) * 16777619U ^ *((byte*) _Keyval + 3)
               ) * 16777619U
               ;
    }

    /// <summary>
    /// Byte size for _Count 16-byte nodes, checked against the limit so count*16 cannot overflow.
    /// </summary>
    internal static uint jah(uint _Count) {
        if (_Count > 268435455U)
        {
            hrl();
        }

        uint _Floor4;
        _Floor4 = _Count * 16;
        return _Floor4;
    }

    /// <summary>
    /// Byte size for _Count 64-byte elements, checked the same way.
    /// </summary>
    internal static uint jai(uint _Count) {
        if (_Count > 67108863U)
        {
            hrl();
        }

        uint _Floor3;
        _Floor3 = _Count * 64;
        return _Floor3;
    }

    internal static unsafe std.ue* qxl(std.ud* _This) {
        return (std.ue*) _This;
    }

    internal static unsafe uint jaj(std.ue* _Al) {
        return 1073741823U;
    }

    internal static unsafe std.tq* qxu(std.ux* _This) {
        return (std.tq*) _This;
    }

    internal static unsafe float* qxv(std.sk* _This) {
        return (float*) _This;
    }

    internal static unsafe std.uj* qxo(std.ui* _This) {
        return (std.uj*) _This;
    }

    internal static unsafe uint jam(std.uj* _Al) {
        return 1073741823U;
    }

    internal static unsafe std.tu* qxw(std.uy* _This) {
        return (std.tu*) _This;
    }

    internal static unsafe float* qxx(std.sj* _This) {
        return (float*) _This;
    }

    internal static unsafe std.sq* qxr(std.sr* _This) {
        return (std.sq*) _This;
    }

    internal static unsafe std.ss* qxs(std.st* _This) {
        return (std.ss*) _This;
    }

    /// <summary>
    /// Takes ownership: returns the stored WorkerControl pointer and zeroes the slot, so the slot
    /// no longer refers to it.
    /// </summary>
    internal static unsafe WorkerControl* jap(std.rg* _This) {
        WorkerControl* _Result;
        _Result = (WorkerControl*) *(int*) _This;
        *(int*) _This = 0;
        return _Result;
    }

    internal static unsafe std.tf* jaq(std.rg* _This) {
        return (std.tf*) _This;
    }

    internal static unsafe std.sy* qxt(std.sz* _This) {
        return (std.sy*) _This;
    }

    internal static unsafe WorkerControl** jar(WorkerControl** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the value the argument points to as the single word.
    /// </summary>
    internal static unsafe std.vr* jas(std.vr* _This, std._Exact_args_t __unnamed000, int* _This_arg) {
        *(int*) _This = *_This_arg;
        return _This;
    }

    /// <summary>
    /// Copies the controller pointer into the holder's only word.
    /// </summary>
    internal static unsafe std.vs* jat(std.vs* _This, BackupEngineController** _Arg) {
        *(int*) _This = *(int*) _Arg;
        return _This;
    }

    internal static unsafe std.to* jau(std.to* _Arg) {
        return _Arg;
    }

    internal static unsafe std.ts* jav(std.ts* _Arg) {
        return _Arg;
    }

    internal static unsafe std.qs* jaw(std.qs* _Val) {
        return _Val;
    }

    internal static unsafe std.qt* jax(std.qt* _Val) {
        return _Val;
    }

    /// <summary>
    /// Exchange: writes the new pointer into *_Val and returns the previous one. The caller becomes
    /// responsible for the returned pointer.
    /// </summary>
    internal static unsafe WorkerControl* jay(WorkerControl** _Val, void** _New_val) {
        WorkerControl* _Result;
        int _Floor2;
        _Result = (WorkerControl*) *(int*) _Val;
        _Floor2 = *(int*) _New_val;
        *(int*) _Val = _Floor2;
        return _Result;
    }

    internal static unsafe std.vt* jbd(std.vt* _This, int* _Arg) {
        *(int*) _This = *_Arg;
        return _This;
    }

    /// <summary>
    /// Records the list, the prev link of _First (word at offset 4) and _First itself. The saved
    /// prev lets the erase later relink the neighbours around the removed span.
    /// </summary>
    internal static unsafe std.rb._Range_eraser* jbg(std.rb._Range_eraser* _This, std.rl* _List_, std.sl* _First_) {
        *(int*) _This = (int) _List_;
        *(int*) ((nint) _This + 4) = *(int*) ((nint) _First_ + 4);
        *(int*) ((nint) _This + 8) = (int) _First_;
        return _This;
    }

    internal static unsafe void jbh(std.ti* _This) { }

    /// <summary>
    /// Same three words for the other list type: the list, the prev of _First, and _First.
    /// </summary>
    internal static unsafe std.qz._Range_eraser* jbk(std.qz._Range_eraser* _This, std.rq* _List_, std.sm* _First_) {
        *(int*) _This = (int) _List_;
        *(int*) ((nint) _This + 4) = *(int*) ((nint) _First_ + 4);
        *(int*) ((nint) _This + 8) = (int) _First_;
        return _This;
    }

    internal static unsafe void jbl(std.tj* _This) { }

    /// <summary>
    /// Computes the ceiling in double precision and narrows the result back to float.
    /// </summary>
    internal static float ceilf(float _X) {
        return (float) System.Math.Ceiling((double) _X);
    }

    /// <summary>
    /// Byte size for _Count 4-byte elements, with the limit checked before the multiply.
    /// </summary>
    internal static uint jbm(uint _Count) {
        if (_Count > 1073741823U)
        {
            hrl();
        }

        uint _Floor6;
        _Floor6 = _Count * 4;
        return _Floor6;
    }

    [SpecialName]
    internal static unsafe std.px* jbn(std.px* _This, std.px* _Other) {
        return _This;
    }

    internal static void _Check_memory_order(uint _Order) { }

    internal static unsafe int* jbo(int* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// FNV-1a over _Count bytes from _First: XOR with each byte, then multiply by the prime. A zero
    /// count returns _Val untouched. Example: folding one byte 0x00 into 2166136261 gives
    /// 2166136261 * 16777619 mod 2^32.
    /// </summary>
    internal static unsafe uint jbp(uint _Val, byte* _First, uint _Count) {
        uint _Idx;
        _Idx = 0;
        if (0 < _Count)
        {
            do
            {
                _Val = (*(byte*) ((nint) _First + _Idx) ^ _Val) * 16777619U;
                ++_Idx;
            } while (_Idx < _Count);
        }

        return _Val;
    }

    /// <summary>
    /// The four-byte FNV-1a fold for an int key, in memory byte order.
    /// </summary>
    internal static unsafe uint jbq(uint _Val, int* _Keyval) {
        return ((((*(byte*) _Keyval ^ _Val) * 16777619U ^ *((byte*) _Keyval + 1)) * 16777619U ^ *((byte*) _Keyval + 2)) * 16777619U
               ^ *((byte*) _Keyval + 3)) * 16777619U;
    }

    /// <summary>
    /// Starts the fold from the FNV-1a offset basis, 2166136261, giving the standard 32-bit hash of
    /// the key's bytes.
    /// </summary>
    internal static unsafe uint jbr(int* _Keyval) {
        return jbq(2166136261U, _Keyval);
    }

    internal static unsafe uint jbs(int* _Keyval) {
        uint _Val;
        _Val = jbr(_Keyval);
        return _Val;
    }

    internal static unsafe uint jbt(int* _Keyval) {
        uint _Val;
        _Val = jbr(_Keyval);
        return _Val;
    }

    /// <summary>
    /// Always returns zero.
    /// </summary>
    internal static long jbx() {
        return 0L;
    }

    internal static void jby(std.memory_order _Order) { }

    /// <summary>
    /// Stores the 64-bit count from *_Val.
    /// </summary>
    internal static unsafe std.chrono.rd* jbz(std.chrono.rd* _This, long* _Val) {
        *(long*) _This = *_Val;
        return _This;
    }

    /// <summary>
    /// Forwards to the Win32 DeleteFileW call, which returns nonzero on success.
    /// </summary>
    internal static unsafe int DeleteFile(char* lpFileName) {
        return DeleteFileW(lpFileName);
    }

    /// <summary>
    /// Element count stored at offset 16.
    /// </summary>
    internal static unsafe uint jca(std.jx* _This) {
        return (uint) *(int*) ((nint) _This + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jcb(std.jx* _This) {
        return *(int*) ((nint) _This + 16) == 0;
    }

    /// <summary>
    /// Placement form: returns _Where without allocating anything.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, bi.__clr_placement_new_t __unnamed002) {
        return _Where;
    }

    internal static unsafe long jcg(std.chrono.rd* _This) {
        return *(long*) _This;
    }

    /// <summary>
    /// Signals the event whose handle is the word at offset 4; SetEvent's nonzero result means
    /// success.
    /// </summary>
    internal static unsafe int jch(CEvent* _This) {
        return SetEvent(*(int*) ((nint) _This + 4));
    }

    internal static unsafe void jci(CSingleLock* _This) {
        qoe(_This);
    }

    internal static unsafe std.chrono.rf* jcj(std.chrono.rf* _This, long* _Val) {
        *(long*) _This = *_Val;
        return _This;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jcl(CBackupProgressInfo* _This) {
        return *((byte*) _This + 20U) != 0;
    }

    internal static unsafe void jcq(std.wa* _This) {
        jee((std.wf*) _This, (std.wg*) _This);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jdf(CBackupProgressInfo* _This) {
        bool _Result;
        _Result = *(int*) ((nint) _This + 128) > 0;
        return _Result;
    }

    /// <summary>
    /// Clears the 64-bit counter at 104 and the int at 112, then resets the rate objects at 144
    /// (kyn) and 184 (qbo).
    /// </summary>
    internal static unsafe void jdi(CBackupProgressInfo* _This) {
        *(long*) ((nint) _This + 104) = 0L;
        *(int*) ((nint) _This + 112) = 0;
        kyn((CalcTransferRate*) ((nint) _This + 144));
        qbo((CTransferRate*) ((nint) _This + 184));
    }

    /// <summary>
    /// Lighter reset: clears only the int at 112, and runs qbu on the rate object at 184, leaving
    /// 104 and 144 untouched.
    /// </summary>
    internal static unsafe void jdj(CBackupProgressInfo* _This) {
        *(int*) ((nint) _This + 112) = 0;
        qbu((CTransferRate*) ((nint) _This + 184));
    }

    /// <summary>
    /// Address of the value stored 16 bytes into the tree node, after its three links and two flag
    /// bytes.
    /// </summary>
    internal static unsafe std.wc* jdo(std.vx* _This) {
        return (std.wc*) (*(int*) _This + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jdp(std.wd* _This, std.wd* _Right) {
        return *(int*) _This != *(int*) _Right;
    }

    /// <summary>
    /// Advances the iterator in place through jei and returns it.
    /// </summary>
    internal static unsafe std.wd* jdq(std.wd* _This) {
        jei((std.vy*) _This);
        return _This;
    }

    internal static unsafe std.wc* jdr(std.wd* _This) {
        return (std.wc*) (*(int*) _This + 16);
    }

    /// <summary>
    /// Looks the key up with jec and wraps the resulting node as the iterator in _Out.
    /// </summary>
    internal static unsafe std.vx* jds(std.wb* _This, std.vx* _Out, int* _Keyval) {
        *(int*) _Out = (int) jec(_This, _Keyval);
        return _Out;
    }

    /// <summary>
    /// Clears the tree. _Root takes the first word, the sentinel head, and the walk starts from the
    /// node at its offset 4. Each right subtree goes to jed, then the loop moves along offset 0 and
    /// frees the node it left. It stops on a node whose byte 13 is nonzero, which is the head.
    /// Afterwards the head's three links point back to itself and the count at offset 4 is zeroed.
    /// </summary>
    internal static unsafe void jdt(std.wb* _This) {
        std.we* _Next;
        std.we* _Root;
        _Root = (std.we*) *(int*) _This;
        for (_Next = (std.we*) *(int*) ((nint) _Root + 4); *((byte*) _Next + 13U) == 0;)
        {
            jed((std.wf*) _This, (std.wg*) _This, (std.we*) *(int*) ((nint) _Next + 8));
            std.we* _Onode = _Next;
            _Next = (std.we*) *(int*) _Next;
            jey((std.wg*) _This, _Onode);
        }

        *(int*) ((nint) _Root + 4) = (int) _Root;
        *(int*) _Root = (int) _Root;
        *(int*) ((nint) _Root + 8) = (int) _Root;
        *(int*) ((nint) _This + 4) = 0;
    }

    /// <summary>
    /// Writes the head node word into _Out.
    /// </summary>
    internal static unsafe std.vx* jdu(std.wb* _This, std.vx* _Out) {
        *(int*) _Out = *(int*) _This;
        return _Out;
    }

    internal static unsafe void jdw(std.wb* _This) {
        jee((std.wf*) _This, (std.wg*) _This);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jdz(ATL.it* str1, char* psz2) {
        return qna(str1, psz2) != 0;
    }

    internal static unsafe std.vx* jea(std.vx* _This, std.we* _Node, std.wf* _List) {
        *(int*) _This = (int) _Node;
        return _This;
    }

    internal static unsafe std.wd* jeb(std.wd* _This, std.we* _Node, std.wf* _List) {
        *(int*) _This = (int) _Node;
        return _This;
    }

    /// <summary>
    /// Frees a whole subtree. It recurses into the subtree at offset 8, then continues along offset
    /// 0, freeing each visited node. A node with byte 13 set ends the walk, so passing the head
    /// frees nothing. Recursion depth follows the offset-8 branches only.
    /// </summary>
    internal static unsafe void jed(std.wf* _This, std.wg* _Al, std.we* _Rootnode) {
        if (*((byte*) _Rootnode + 13U) == 0)
        {
            do
            {
                jed(_This, _Al, (std.we*) *(int*) ((nint) _Rootnode + 8));
                std.we* _Oldnode = _Rootnode;
                _Rootnode = (std.we*) *(int*) _Rootnode;
                jey(_Al, _Oldnode);
            } while (*((byte*) _Rootnode + 13U) == 0);
        }
    }

    internal static unsafe std.wc* jeg(std.wc* _Val) {
        return _Val;
    }

    internal static unsafe std.wc* jeh(std.wc* _Val) {
        return _Val;
    }

    internal static unsafe std.vy* jej(std.vy* _This, std.we* _Pnode, std.wf* _Plist) {
        *(int*) _This = (int) _Pnode;
        return _This;
    }

    internal static unsafe std.wk* jek(std.vx* _This, std.wk* _Out) {
        *(int*) _Out = *(int*) _This;
        return _Out;
    }

    internal static unsafe std.wc* jel(std.vx* _This) {
        return (std.wc*) (*(int*) _This + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jem(std.wd* _This, std.wd* _Right) {
        return *(int*) _This == *(int*) _Right;
    }

    internal static unsafe std.wc* jen(std.wd* _This) {
        return (std.wc*) (*(int*) _This + 16);
    }

    internal static unsafe void jeo(std.wf* _This, std.we* _Ptr) { }

    /// <summary>
    /// Views the tree object as its node-list type; the address is unchanged.
    /// </summary>
    internal static unsafe std.wf* jep(std.wb* _This) {
        return (std.wf*) _This;
    }

    internal static unsafe std.wg* jeq(std.wb* _This) {
        return (std.wg*) _This;
    }

    /// <summary>
    /// Zeroes the head and count words, then installs a fresh sentinel head from jgb.
    /// </summary>
    internal static unsafe std.wb* jes(std.wb* _This, std.wl* _Parg) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        *(int*) _This = (int) jgb((std.wg*) _This);
        return _This;
    }

    internal static unsafe std.wk* jet(std.wk* _This, std.we* _Node, std.wf* _List) {
        *(int*) _This = (int) _Node;
        return _This;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jev(std.wb* _This, std.we* _Bound, int* _Keyval) {
        return *((byte*) _Bound + 13U) == 0 && !(*_Keyval < *(int*) ((nint) _Bound + 16));
    }

    /// <summary>
    /// Exchange: stores the new node pointer and returns the old one.
    /// </summary>
    internal static unsafe std.we* jew(std.we** _Val, std.we** _New_val) {
        std.we* _Result;
        std.we* _Floor2;
        _Result = (std.we*) *(int*) _Val;
        _Floor2 = (std.we*) *(int*) _New_val;
        *(int*) _Val = (int) _Floor2;
        return _Result;
    }

    internal static unsafe void jex(std.wg* _Al, std.we* _Ptr) {
        jey(_Al, _Ptr);
    }

    /// <summary>
    /// Frees a 32-byte node, the size jgb allocates.
    /// </summary>
    internal static unsafe void jey(std.wg* _Al, std.we* _Ptr) {
        delete((void*) _Ptr, 32);
    }

    /// <summary>
    /// Builds a pair of a node pointer and a bool byte at offset 4.
    /// </summary>
    internal static unsafe std.wh* jez(std.wh* _This, std.we** _Val1, bool* _Val2) {
        *(int*) _This = *(int*) _Val1;
        *((byte*) _This + 4U) = *((byte*) _Val2);
        return _This;
    }

    internal static unsafe std.wh* jfb(std.wh* _This, std.we** _Val1, bool* _Val2) {
        *(int*) _This = *(int*) _Val1;
        *((byte*) _This + 4U) = *((byte*) _Val2);
        return _This;
    }

    internal static unsafe std.wc* jfc(std.wc* _Val) {
        return _Val;
    }

    internal static unsafe std.wc* jfd(std.wc* _Val) {
        return _Val;
    }

    internal static unsafe std.wf* jfe(std.wf* _Val) {
        return _Val;
    }

    /// <summary>
    /// Zeroes both words; the argument tags carry no data.
    /// </summary>
    internal static unsafe std.wo* jff(std.wo* _This, std._One_then_variadic_args_t __unnamed000, std.wl* _Val1, std._Zero_then_variadic_args_t* _Args) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        return _This;
    }

    /// <summary>
    /// Releases the node held at offset 4 and zeroes the slot so the holder no longer owns it.
    /// </summary>
    internal static unsafe std.we* jfg(std.wp* _This) {
        std.we* _Result;
        _Result = (std.we*) *(int*) ((nint) _This + 4);
        *(int*) ((nint) _This + 4) = 0;
        return _Result;
    }

    internal static unsafe void jfh(std.wn* _This) {
        jgc((std.wp*) _This);
    }

    internal static unsafe std.wg* jfi(std.wq* _This) {
        return (std.wg*) _This;
    }

    internal static unsafe std.wf* qxy(std.wb* _This) {
        return (std.wf*) _This;
    }

    /// <summary>
    /// Replaces the head word with a newly built sentinel from jgb.
    /// </summary>
    internal static unsafe void jfm(std.wb* _This) {
        *(int*) _This = (int) jgb((std.wg*) _This);
    }

    /// <summary>
    /// Calls jgz when the count at offset 4 equals 134217727.
    /// </summary>
    internal static unsafe void jfn(std.wb* _This) {
        if (134217727 == *(int*) ((nint) _This + 4))
        {
            jgz();
        }
    }

    internal static unsafe void jfo(std.wr* _This) {
        jgc((std.wp*) _This);
    }

    /// <summary>
    /// Zeroes both words.
    /// </summary>
    internal static unsafe std.wq* jfp(std.wq* _This, std._Zero_then_variadic_args_t _Zero_args) {
        *(int*) _This = 0;
        *(int*) ((nint) _This + 4) = 0;
        return _This;
    }

    internal static unsafe int* jfq(std.wc* _Val) {
        return (int*) _Val;
    }

    internal static unsafe void jfr(std.wg* __unnamed000, std.wc* _Ptr) { }

    internal static unsafe void jfs(std.we** _Obj) { }

    internal static unsafe std.we** jft(std.we** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the node pointer from *_Val into *_Obj.
    /// </summary>
    internal static unsafe void jfv(std.we** _Obj, std.we** _Val) {
        *(int*) _Obj = *(int*) _Val;
    }

    internal static unsafe std.we** jfw(std.we** _Arg) {
        return _Arg;
    }

    internal static unsafe std.wl* jfx(std.wl* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Exchange through untyped storage: returns the old node and stores the new word.
    /// </summary>
    internal static unsafe std.we* jfy(std.we** _Val, void** _New_val) {
        std.we* _Result;
        int _Floor2;
        _Result = (std.we*) *(int*) _Val;
        _Floor2 = *(int*) _New_val;
        *(int*) _Val = _Floor2;
        return _Result;
    }

    internal static unsafe std.wf* jfz(std.wf* _Val) {
        return _Val;
    }

    /// <summary>
    /// Builds the sentinel head: 32 bytes with all three links pointing at itself and bytes 12 and
    /// 13 set to 1. The nonzero byte 13 is what jdt, jed and jev test to stop at the head.
    /// </summary>
    internal static unsafe std.we* jgb(std.wg* _Al) {
        void* _Ptr;
        _Ptr = @new(32);
        *(int*) _Ptr = (int) _Ptr;
        *(int*) ((nint) _Ptr + 4) = (int) _Ptr;
        *(int*) ((nint) _Ptr + 8) = (int) _Ptr;
        *((byte*) _Ptr + 12U) = 1;
        *((byte*) _Ptr + 13U) = 1;
        return (std.we*) _Ptr;
    }
}
