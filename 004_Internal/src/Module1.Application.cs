using System;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Set once the process exits (SDEventReceiver): from then on handles are no longer turned back
    /// into objects.
    /// </summary>
    internal static bool bProcessExited = false;

    /// <summary>
    /// Body of the 12-argument Application constructor: the resource dispenser opens the session of
    /// the program for papp, and papp becomes the application of this thread. A login that failed
    /// with the same values less than 5 seconds ago is refused without being tried again.
    /// </summary>
    internal static void Native_Application_CreateFromResDisp(global::DalteRia.Application papp, string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName, string strPassword, global::DalteRia.LanguageCode eLanguage, int iOpt, int iTimeToLive, int iWaitTime, ref bool bNewInst, global::DalteRia.ProgStartingEventHandler pProgStartingV)
    {
        string strLang = ((int)eLanguage).ToString();

        if (global::DalteRia.Internal.ConnectionError.IsConnectionInError(strSysName, strPrgName, strConnectName, strUserName, strPassword, strLang, "CreateFromResDisp"))
        {
            throw new global::DalteRia.OtherErrException("The same login failed less than 5 seconds ago: " + strSysName + "." + strPrgName + " on " + strConnectName + ".", 1, 0);
        }

        int iErr = RDOpenAppF(papp, strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, iOpt, iTimeToLive, iWaitTime, pProgStartingV);
        if (iErr != 0)
        {
            global::DalteRia.Internal.ConnectionError.AddConnectionError(strSysName, strPrgName, strConnectName, strUserName, strPassword, strLang, "CreateFromResDisp");
            throw new global::DalteRia.OtherErrException("Unable to open " + strSysName + "." + strPrgName + " on " + strConnectName + ".", iErr, 0);
        }

        bNewInst = true;
        EnsureApplicationNativeInternal(papp);
        Thread.SetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot, papp);
    }

    /// <summary>
    /// The application of this thread, at run time as in a designer.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_GetApplication([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDesign)
    {
        return Thread.GetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot) as global::DalteRia.Application;
    }

    /// <summary>
    /// Closes the application of this thread and leaves the thread without one.
    /// </summary>
    internal static void Native_Application_Reset()
    {
        global::DalteRia.Application app = Native_Application_GetApplication(false);

        Thread.SetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot, null);
        if (app != null)
        {
            RDCloseAppF(app);
        }
    }

    /// <summary>
    /// Asked by the engine when it must free everything: every application the resource dispenser
    /// holds is closed at once.
    /// </summary>
    internal static void Native_Application_ForceDispose()
    {
        Thread.SetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot, null);
        DNetResDispCloseAllB(0);
    }

    /// <summary>
    /// An application taken again from the pool becomes the application of this thread.
    /// </summary>
    internal static void SetThreadApplication(global::DalteRia.Application app)
    {
        EnsureApplicationNativeInternal(app);
        Thread.SetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot, app);
    }

    /// <summary>
    /// Creates an application from a connection profile: the resource set given, else the
    /// connection resource found from typeRes (DNetGetResSetP), else the program's configuration
    /// (GetConfigSetting). A language other than Default replaces the profile's. appOld is kept
    /// when it is already that session. Null when the profile names no system or program.
    /// </summary>
    internal static global::DalteRia.Application CreateApplicationFromProfile(Type typeRes, IServiceProvider sp, ResourceSet rs, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDesign, global::DalteRia.LanguageCode eLanguage, global::DalteRia.Application appOld, global::DalteRia.ProgStartingEventHandler delProgStarting)
    {
        if (rs == null)
        {
            rs = DNetGetResSetP(typeRes);
        }

        string strPrgName = ProfileValue(rs, "PrgName");
        string strSysName = ProfileValue(rs, "SysName");
        string strConnectName = ProfileValue(rs, "ConnName");
        string strUserName = ProfileValue(rs, "UserName");
        string strPassword = ProfileValue(rs, "Pwd");
        string strLanguage = ProfileValue(rs, "Language");
        string strDataConnectName = ProfileValue(rs, "DataConnName");

        if (string.IsNullOrEmpty(strSysName) || string.IsNullOrEmpty(strPrgName))
        {
            return null;
        }
        if (eLanguage == global::DalteRia.LanguageCode.Default && !string.IsNullOrEmpty(strLanguage))
        {
            eLanguage = (global::DalteRia.LanguageCode)Enum.Parse(typeof(global::DalteRia.LanguageCode), strLanguage);
        }

        if (appOld != null && appOld.IsProgramStarted() &&
            appOld.IsThisInstance(strSysName, strPrgName, strConnectName, strUserName, strPassword, eLanguage, 4096, strDataConnectName))
        {
            SetThreadApplication(appOld);
            return appOld;
        }

        bool bNew;
        return new global::DalteRia.Application(strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, 0, 0, 0, out bNew, delProgStarting);
    }

    static string ProfileValue(ResourceSet rs, string strName)
    {
        return rs != null ? rs.GetString(strName, true) : GetConfigSetting(strName);
    }

    /// <summary>
    /// Pre-processing of a message for a hooked control (SubClass*L): mouse messages become the
    /// field's mouse events, and a focus the helper asked to ignore is swallowed. False stops the
    /// message before the control's own procedure; result is then what the window procedure returns.
    /// </summary>
    internal static unsafe bool PreProcessHookedMsg(HWND__ * hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bCombo, uint iMsg, ref uint wParam, int lParam, ref int result)
    {
        global::DalteRia.DalteRiaField dalteRiaField = Control.FromChildHandle((IntPtr)(void *)GetParent(hWnd)) as global::DalteRia.DalteRiaField;
        global::DalteRia.Internal.DalteRiaFieldHelper dalteRiaFieldHelper = dalteRiaField == null ? null : dalteRiaField.m_helper as global::DalteRia.Internal.DalteRiaFieldHelper;

        if (dalteRiaFieldHelper != null)
        {
            if (iMsg >= WM_MOUSEMOVE && iMsg <= WM_MBUTTONDBLCLK)
            {
                dalteRiaFieldHelper.OnMouseMsg((int)iMsg, wParam, lParam);
            }
            else if (iMsg == WM_SETFOCUS && dalteRiaFieldHelper.m_bIgnoreSetFocus)
            {
                result = 0;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Post-processing after the control's own procedure: a combo's edit or list wants every key,
    /// so that the field, not the dialog, handles Return, Tab and the arrows.
    /// </summary>
    internal static unsafe bool PostProcessHookedMsg(HWND__ * hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bCombo, uint iMsg, ref uint wParam, int lParam, ref int result)
    {
        if (iMsg == WM_GETDLGCODE && bCombo)
        {
            result |= DLGC_WANTALLKEYS;
        }
        return true;
    }
}
