// Stand-in for the native engine's types and the C/C++ runtime's types that Module1 (004) and
// DalteRiaFieldHelper (003) name (the native engine is not in the repository). The engine's structs
// are opaque: they are only reached through pointers. The namespaces b and std and the type hj hold
// the C++/CLI runtime's residue that Module1 keeps.
using System;

internal struct SCMisSession { }
internal struct SCGrp { }
internal struct SCGrpObj { }
internal struct _FldS { }
internal struct _FormS { }
internal struct HWND__ { }
internal struct HFONT__ { }
internal struct tagRECT { public int left, top, right, bottom; }
internal struct tagVARIANT { public ushort vt; public ushort r1, r2, r3; public long data; }
internal struct _variant_t { public tagVARIANT v; }
internal struct _GUID { public uint Data1; public ushort Data2, Data3; public ulong Data4; }
internal struct _bstr_t
{
    public int m_Data;

    /// <summary>The shared block of a _bstr_t: wide string, narrow copy, reference count.</summary>
    internal struct Data_t { public int m_wstr, m_str, m_RefCount; }
}
internal struct hj { public int m_handle; }

/// <summary>Field events of the native engine.</summary>
internal enum _FldEventE { FLDEVT_CHANGED, FLDEVT_VALIDATE, FLDEVT_ENTER, FLDEVT_LEAVE }

/// <summary>Events of a field's native controls, passed with a _CtlEventS.</summary>
internal enum _CtlEventE { CTLEVT_COMMAND, CTLEVT_KEYDOWN, CTLEVT_GETFORM }

/// <summary>The wParam and lParam of a control event, as in the window message it comes from.</summary>
internal struct _CtlEventS { public ulong wParam; public long lParam; }

/// <summary>What the resource dispenser reports about an application it creates.</summary>
internal enum RESDISPEVENTE { RESDISP_CREATED, RESDISP_REUSED, RESDISP_RELEASED }

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

namespace b
{
    internal struct LanguageSupport { public hj m_handle; }

    internal static class Progress
    {
        internal enum State { Neither, Started, Finished }
    }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public Exception NestedException;

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    /// <summary>Runs the module's clean-up handlers when the domain unloads or the process exits.</summary>
    internal class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}

namespace std
{
    internal struct _Exception_ptr { public IntPtr _Data1, _Data2; }
    internal struct _Iterator_base12 { public int _Myproxy, _Mynextiter; }
    internal struct ay { }
    internal struct exception { public int _Mywhat, _Mydofree; }
    internal struct runtime_error { public exception _Base; }
    internal struct locale { public int _Ptr; }
}
