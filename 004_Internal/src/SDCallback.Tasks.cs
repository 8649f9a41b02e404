using System;
using System.Runtime.InteropServices;
using System.Threading;
using DalteRia;

sealed partial class SDCallback
{
    /// <summary>
    /// The native library starts (again after a reload): the domain-unload and process-exit
    /// handlers are attached once, the callbacks the engine calls are kept, and the engine's
    /// message boxes are collected from now on. 0 = started.
    /// </summary>
    public static int DNetInitTaskF([MarshalAs(UnmanagedType.U1)] Boolean bReload)
    {
        if (!SDEventReceiver.BRegistred)
        {
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(SDEventReceiver.AppDomainUnloadEventHandlerV);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(SDEventReceiver.ProcessExitEventHandlerV);
            SDEventReceiver.BRegistred = true;
        }

        unsafe
        {
            m_pDNetForceDisposeV = new PDNETFORCEDISPOSEV(DNetForceDisposeV);
            m_pDNetForceGCV = new PDNETFORCEGCV(DNetForceGCV);
        }
        RedirectMsgBox.GetRedirectP(true);

        return 0;
    }

    /// <summary>
    /// First step of the library's clean-up: message boxes are no longer redirected.
    /// </summary>
    public static void DNetPreCleanUpTaskV([MarshalAs(UnmanagedType.U1)] Boolean bReload)
    {
        RedirectMsgBox mb = RedirectMsgBox.GetRedirectP(false);

        if (mb != null)
        {
            mb.Dispose();
        }
    }

    /// <summary>
    /// Last step of the library's clean-up: the callbacks are let go.
    /// </summary>
    public static void DNetFinalCleanUpTaskV([MarshalAs(UnmanagedType.U1)] Boolean bReload)
    {
        m_pDNetForceDisposeV = null;
        m_pDNetForceGCV = null;
    }

    public static void DNetCleanUpTaskV([MarshalAs(UnmanagedType.U1)] Boolean bReload)
    {
        DNetPreCleanUpTaskV(bReload);
        DNetFinalCleanUpTaskV(bReload);
    }

    /// <summary>
    /// Before a reload the application of this thread is kept in a handle that the engine gives
    /// back to DNetEndReloadTask.
    /// </summary>
    unsafe public static void* DNetBeginReloadTask()
    {
        GCHandle hApp = GCHandle.Alloc(Thread.GetData(DalteRia.Internal.ApplicationNativeInternal.m_appSlot));

        return (void*)GCHandle.ToIntPtr(hApp);
    }

    unsafe public static void DNetEndReloadTask(void* pData)
    {
        GCHandle hApp = GCHandle.FromIntPtr((IntPtr)pData);

        Thread.SetData(DalteRia.Internal.ApplicationNativeInternal.m_appSlot, hApp.Target);
        hApp.Free();
    }
}
