/*
 * Declares delegate signatures for callbacks exchanged with native code. SDCallback holds static
 * slots for delegate instances and two handlers. One forces a full garbage collection; the other
 * forwards a dispose request to Module1.
 */
using System;
using System.Runtime.InteropServices;
using DalteRia;

/// <summary>
/// MarshalAs U1 marshals Boolean as a single byte instead of the default four-byte Win32 BOOL.
/// </summary>
delegate void PDNETCLEANUPTASKV([MarshalAs(UnmanagedType.U1)]Boolean p0);
delegate int PDNETINITTASKF([MarshalAs(UnmanagedType.U1)]Boolean bReload);
unsafe delegate void* PDNETBEGINRELOADTASK();
unsafe delegate void PDNETENDRELOADTASK(void* p0);
unsafe delegate void PDNETREPCREATIONEVENTV(void* p0, RESDISPEVENTE p1);
unsafe delegate void PDNETCPICCALLBACKV(void* p0, void* p1, sbyte* p2, UInt32 p3);
unsafe delegate void PDNETFORCEGCV(void* p0, void* p1);
delegate void PDNETFORCEDISPOSEV();
unsafe delegate void PDNETRELEASEWRAPPEROBJV(Int64 p0, [MarshalAs(UnmanagedType.U1)]Boolean p1);
// Fld Delegates
unsafe delegate void PDNETFLDEVENTHANDLERV(_FldS* hFld, _FldEventE eEvent);
unsafe delegate void PDNETFLDERRHANDLERV(_FldS* hFld, Int32 fErr, sbyte* pszErrMsg);
unsafe delegate void PDNETFIREFLDCTLEVENTV(_CtlEventE eCtlEvent, void* pData);
unsafe delegate void* PDNETFINDFORMBYFLDH(_FldS* hFld);
unsafe delegate int PDNETSETFOCUSTOFLDCTLB(void* hForm, _FldS* hFld);
// Form Delegates
unsafe delegate void PDNETFIREEVENTV(UInt32 iUniqueId, Int32 iCreate, Int32 iFirst, Int32* piErr);
unsafe delegate Int32 PDNETMBOXREDIRECTB(Int32 iUniqueId,
    sbyte* pszTitle, sbyte* pszMsg,
    UInt32 uType, UInt32* puResult);

sealed partial class SDCallback
{
    /// <summary>
    /// Both pointer arguments are ignored. It collects all generations, then blocks until pending
    /// finalizers have run.
    /// </summary>
    unsafe static public void DNetForceGCV(void* p0, void* p1)
    {
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
    }

    static public void DNetForceDisposeV()
    {
        Module1.Native_Application_ForceDispose();
    }

    /// <summary>
    /// Static fields keep any delegate stored in them reachable for the lifetime of the AppDomain.
    /// </summary>
    public static PDNETFORCEDISPOSEV m_pDNetForceDisposeV;
    public static PDNETRELEASEWRAPPEROBJV m_pDNetReleaseWrapperObjV;
    public static PDNETFORCEGCV m_pDNetForceGCV;

    public static PDNETFLDEVENTHANDLERV m_pDNetFldEventHandlerV;
    public static PDNETFLDERRHANDLERV m_pDNetFldErrHandlerV;
    public static PDNETFIREFLDCTLEVENTV m_pDNetFireFldCtlEventV;
    public static PDNETFINDFORMBYFLDH m_pDNetFindFormByFldH;
    public static PDNETSETFOCUSTOFLDCTLB m_pDNetSetFocusToFldCtlB;
    public static PDNETFIREEVENTV m_pDNetFireEventV;
    public static PDNETCPICCALLBACKV m_pDNetCPICCallBackV;
}
