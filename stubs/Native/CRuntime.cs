// Stand-in for the C/C++ runtime and the Windows runtime functions (kernel32, oleaut32) that Module1
// (004) calls, and for the C++/CLI start-up state it keeps: the other part of the partial class
// Module1. Memory comes from Marshal.AllocHGlobal; the allocations are counted for the native
// engine's memory trace (NativeEngine.cs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    // C++/CLI start-up state: uint.MaxValue = not set.
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state = __enative_startup_state.__uninitialized;
    internal static bool uh, uj, ui, us, tu;
    internal static int tz, tp, uk;
    internal static b.Progress.State uc, tx, uf, ts;

    /// <summary>Live blocks of @new with their sizes.</summary>
    static readonly Dictionary<IntPtr, uint> s_dictBlocks = new Dictionary<IntPtr, uint>();
    static long s_lNewCount, s_lDeleteCount;

    internal static unsafe void * @new(uint size)
    {
        IntPtr p = Marshal.AllocHGlobal((int)Math.Max(size, 1U));

        lock (s_dictBlocks)
        {
            s_dictBlocks[p] = size;
            s_lNewCount++;
        }
        return (void *)p;
    }

    internal static unsafe void delete(void * p)
    {
        if (p == null)
        {
            return;
        }
        lock (s_dictBlocks)
        {
            s_dictBlocks.Remove((IntPtr)p);
            s_lDeleteCount++;
        }
        Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static unsafe void * memcpy(void * dst, void * src, uint size)
    {
        Buffer.MemoryCopy(src, dst, size, size);
        return dst;
    }

    internal static unsafe void * memmove(void * dst, void * src, uint size)
    {
        Buffer.MemoryCopy(src, dst, size, size);
        return dst;
    }

    internal static void _com_issue_error(int hr)
    {
        throw new COMException("COM error", hr);
    }

    internal static unsafe int InterlockedIncrement(int * p)
    {
        return Interlocked.Increment(ref *p);
    }

    internal static unsafe int InterlockedDecrement(int * p)
    {
        return Interlocked.Decrement(ref *p);
    }

    internal static void SysFreeString(uint bstr)
    {
        Marshal.FreeBSTR((IntPtr)bstr);
    }

    internal static unsafe void VariantInit(tagVARIANT * v)
    {
        v->vt = 0;
    }

    internal static unsafe int VariantCopy(tagVARIANT * dst, tagVARIANT * src)
    {
        *dst = *src;
        return 0;
    }

    /// <summary>A narrow string to a new BSTR (the 32-bit pointer the residue stores).</summary>
    internal static unsafe int acq(sbyte * s)
    {
        return (int)Marshal.StringToBSTR(new string(s));
    }

    /// <summary>Frees a narrow string block (delete[]).</summary>
    internal static void abg(uint p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    // Destructors of the engine's session and group objects: they hold nothing the stand-in frees.
    internal static unsafe void abj(SCMisSession * e) { }
    internal static unsafe void acm(SCGrp * e) { }

    // C++ library residue: exception, iterator and locale helpers.
    internal static unsafe void abe(std.exception * e) { }
    internal static void acu(int locale) { }
    internal static unsafe void yv(std._Iterator_base12 * e, std._Iterator_base12 * right)
    {
        e->_Myproxy = right->_Myproxy;
    }
    internal static unsafe void __ExceptionPtrCopy(void * dst, void * src)
    {
        *(std._Exception_ptr *)dst = *(std._Exception_ptr *)src;
    }

    // C++/CLI module start-up and exit: this assembly is no mixed-mode DLL, so there is nothing to
    // initialise and no native exit list to run.
    internal static bool xj() { return false; }
    internal static bool xk() { return false; }
    internal static void xn() { }
    internal static unsafe void yb(b.LanguageSupport * languageSupport) { }
    internal static void ye() { }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }
    internal static void _cexit() { }
}
