// Stand-in for the DalteRia runtime's native engine (its unmanaged core, not in the repository): the
// engine functions that Module1 (004) and DalteRiaFieldHelper (003) call, as the other part of the
// partial class Module1. Each does the simplest real thing on this stand-in's own state: library
// start and reload, message boxes (handed to the redirect of the domain), threading mode, the
// designer freeze flag, the resource dispenser's open applications, a memory trace of the native
// blocks, ghost forms, and fields with their controls (Windows Forms controls inside the field).
// The engine writes its traces with System.Diagnostics.Trace, category "DalteRia native".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalteRia;
using DalteRia.Internal;
using Application = DalteRia.Application;

internal partial class Module1
{
    const string TraceCategory = "DalteRia native";
    const uint MB_ICONERROR = 0x10;
    const int ErrInCall = 5;

    static bool s_bLibStarted;
    /// <summary>Engine calls in progress on this thread: the threading mode cannot change meanwhile.</summary>
    [ThreadStatic]
    static int s_iCallDepth;
    static ThreadingMode s_eThreadingMode = ThreadingMode.SingleThreaded;
    static bool s_bFreezeDesigner;
    static bool s_bResDispLoaded;
    static readonly Dictionary<int, PDNETMBOXREDIRECTB> s_dictMsgBoxRedirect = new Dictionary<int, PDNETMBOXREDIRECTB>();
    /// <summary>The applications the resource dispenser opened and that are not closed yet.</summary>
    static readonly List<Application> s_listResDisp = new List<Application>();
    /// <summary>The session id the resource dispenser gave last.</summary>
    static int s_iLastSessionId;
    static Dictionary<IntPtr, uint> s_dictMarkStart, s_dictMarkEnd;

    #region Library

    /// <summary>The library starts with the first call that needs it and calls back DNetInitTaskF.</summary>
    static void LibStartV()
    {
        if (!s_bLibStarted)
        {
            s_bLibStarted = true;
            DNetInitTaskF();
        }
    }

    /// <summary>Reload of the library: the .NET side keeps its state, cleans up, starts again and gets its state back.</summary>
    internal static unsafe void DLibReloadTask(PDNETINITTASKF pInitTask, PDNETCLEANUPTASKV pCleanUpTask, PDNETBEGINRELOADTASK pBeginTask, PDNETENDRELOADTASK pEndTask)
    {
        void * pState = pBeginTask();

        pCleanUpTask(true);
        pInitTask(true);
        pEndTask(pState);
    }

    internal static void DLibSetMsgBoxRedirectV(int iDomainId, PDNETMBOXREDIRECTB pRedirect)
    {
        lock (s_dictMsgBoxRedirect)
        {
            if (pRedirect != null)
            {
                s_dictMsgBoxRedirect[iDomainId] = pRedirect;
            }
            else
            {
                s_dictMsgBoxRedirect.Remove(iDomainId);
                Trace.WriteLine("message boxes of domain " + iDomainId + " no longer redirected", TraceCategory);
            }
        }
    }

    /// <summary>
    /// The engine's message box: given to the redirect of this domain, else written to the error
    /// output (the stand-in shows no window). The button chosen, IDOK.
    /// </summary>
    internal static unsafe uint LibMsgBoxU(string strTitle, string strMsg, uint uType)
    {
        PDNETMBOXREDIRECTB pRedirect;
        uint uResult = 1;
        int iDomainId = AppDomain.CurrentDomain.Id;

        lock (s_dictMsgBoxRedirect)
        {
            s_dictMsgBoxRedirect.TryGetValue(iDomainId, out pRedirect);
        }
        if (pRedirect == null)
        {
            Console.Error.WriteLine(strTitle + ": " + strMsg);
            return uResult;
        }

        IntPtr pszTitle = Marshal.StringToHGlobalAnsi(strTitle), pszMsg = Marshal.StringToHGlobalAnsi(strMsg);
        try
        {
            pRedirect(iDomainId, (sbyte *)pszTitle, (sbyte *)pszMsg, uType, &uResult);
        }
        finally
        {
            Marshal.FreeHGlobal(pszTitle);
            Marshal.FreeHGlobal(pszMsg);
        }
        return uResult;
    }

    internal static ThreadingMode LibGetThreadingModeE()
    {
        return s_eThreadingMode;
    }

    /// <summary>0, or ErrInCall while an engine call is in progress.</summary>
    internal static int LibSetThreadingModeF(ThreadingMode eThreadingMode)
    {
        if (s_iCallDepth > 0)
        {
            return ErrInCall;
        }
        s_eThreadingMode = eThreadingMode;
        return 0;
    }

    internal static bool GetFreezeDesignerB()
    {
        return s_bFreezeDesigner;
    }

    internal static void SetFreezeDesignerV(bool bValue)
    {
        s_bFreezeDesigner = bValue;
    }

    /// <summary>True when the application of this thread has started its program.</summary>
    internal static bool LibIsProgramStarted()
    {
        Application app = Native_Application_GetApplication(false);

        return app != null && app.IsProgramStarted();
    }

    #endregion

    #region Resource dispenser

    /// <summary>
    /// Opens the program of papp: ProgStarting is raised, then the program starts and gets a
    /// session id of its own; a failure is shown in a message box and its code returned. 0 = open.
    /// </summary>
    internal static int RDOpenAppF(Application papp, string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName, string strPassword, LanguageCode eLanguage, int iOpt, int iTimeToLive, int iWaitTime, ProgStartingEventHandler pProgStartingV)
    {
        LibStartV();
        s_bResDispLoaded = true;
        s_iCallDepth++;
        try
        {
            if (pProgStartingV != null)
            {
                pProgStartingV(papp, EventArgs.Empty);
            }

            int iErr = papp.Init(strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage);
            if (iErr != 0)
            {
                LibMsgBoxU(strSysName + "." + strPrgName, papp.Errors[papp.Errors.Count - 1].Msg, MB_ICONERROR);
                return iErr;
            }
            lock (s_listResDisp)
            {
                s_listResDisp.Add(papp);
                papp.SessionId = ++s_iLastSessionId;
            }
            return 0;
        }
        finally
        {
            s_iCallDepth--;
        }
    }

    /// <summary>Closes one application of the resource dispenser.</summary>
    internal static void RDCloseAppF(Application app)
    {
        lock (s_listResDisp)
        {
            s_listResDisp.Remove(app);
        }
        app.Dispose();
    }

    /// <summary>
    /// Closes every application the resource dispenser holds, then lets the finalizers of their
    /// objects run. 1 when none is left.
    /// </summary>
    internal static int DNetResDispCloseAllB(int iTimeOut)
    {
        Application[] arrApps;

        lock (s_listResDisp)
        {
            arrApps = s_listResDisp.ToArray();
        }
        foreach (Application app in arrApps)
        {
            RDCloseAppF(app);
        }
        Trace.WriteLine("resource dispenser: " + arrApps.Length + " application(s) closed", TraceCategory);
        unsafe
        {
            if (SDCallback.m_pDNetForceGCV != null)
            {
                SDCallback.m_pDNetForceGCV(null, null);
            }
        }
        lock (s_listResDisp)
        {
            return s_listResDisp.Count == 0 ? 1 : 0;
        }
    }

    /// <summary>The domain of that hash code goes away: its applications are closed.</summary>
    internal static void DNetResDispFlushVMV(uint uAppDomainHash)
    {
        if ((uint)AppDomain.CurrentDomain.GetHashCode() == uAppDomainHash)
        {
            Application[] arrApps;

            lock (s_listResDisp)
            {
                arrApps = s_listResDisp.ToArray();
            }
            foreach (Application app in arrApps)
            {
                RDCloseAppF(app);
            }
            Trace.WriteLine("resource dispenser: domain " + uAppDomainHash + " flushed, " + arrApps.Length + " application(s) closed", TraceCategory);
        }
    }

    /// <summary>
    /// Loads the resource dispenser and closes the applications it holds when iTimeOut is not 0;
    /// the number closed.
    /// </summary>
    internal static int RDCloseResDispF(int iTimeOut)
    {
        s_bResDispLoaded = true;
        if (iTimeOut == 0)
        {
            return 0;
        }
        int iCount;
        lock (s_listResDisp)
        {
            iCount = s_listResDisp.Count;
        }
        DNetResDispCloseAllB(iTimeOut);
        return iCount;
    }

    #endregion

    #region Memory trace

    static Dictionary<IntPtr, uint> MemSnapshot()
    {
        lock (s_dictBlocks)
        {
            return new Dictionary<IntPtr, uint>(s_dictBlocks);
        }
    }

    /// <summary>Blocks in use, their bytes, and the allocations and frees so far.</summary>
    internal static void MemDumpStatV()
    {
        lock (s_dictBlocks)
        {
            Trace.WriteLine("memory: " + s_dictBlocks.Count + " block(s) in use, " + s_dictBlocks.Values.Sum(s => (long)s) + " byte(s); " + s_lNewCount + " allocation(s), " + s_lDeleteCount + " free(s)", TraceCategory);
        }
    }

    internal static void MemDumpMarkStartV()
    {
        s_dictMarkStart = MemSnapshot();
        s_dictMarkEnd = null;
    }

    internal static void MemDumpMarkEndV()
    {
        s_dictMarkEnd = MemSnapshot();
    }

    /// <summary>The blocks allocated between the two marks (or since the start mark) and still in use.</summary>
    internal static void MemDumpIntervalV()
    {
        Dictionary<IntPtr, uint> dictStart = s_dictMarkStart ?? new Dictionary<IntPtr, uint>();
        Dictionary<IntPtr, uint> dictEnd = s_dictMarkEnd ?? MemSnapshot();
        Dictionary<IntPtr, uint> dictNow = MemSnapshot();
        List<KeyValuePair<IntPtr, uint>> listKept = dictEnd.Where(b => !dictStart.ContainsKey(b.Key) && dictNow.ContainsKey(b.Key)).ToList();

        Trace.WriteLine("memory: " + listKept.Count + " block(s) allocated in the interval still in use, " + listKept.Sum(b => (long)b.Value) + " byte(s)", TraceCategory);
        foreach (KeyValuePair<IntPtr, uint> block in listKept)
        {
            Trace.WriteLine("  block 0x" + block.Key.ToString("x") + ": " + block.Value + " byte(s)", TraceCategory);
        }
    }

    #endregion

    #region Forms and fields

    /// <summary>A ghost form: the engine's form behind the fields of one window.</summary>
    class NativeForm
    {
        public IntPtr m_hActiveFld;
    }

    /// <summary>The controls the engine built for one field.</summary>
    class NativeFldCtl
    {
        public FieldDef m_fieldDef;
        public IntPtr m_hFld;
        public IntPtr m_hCtlReg;
        public Control[] m_arrCtls;
        public IntPtr m_pcwnd;
        /// <summary>Set while the engine itself puts the value in the controls: no notification then.</summary>
        public bool m_bShowing;
    }

    /// <summary>A field of the engine is the field definition: one handle each.</summary>
    static readonly Dictionary<FieldDef, IntPtr> s_dictFld = new Dictionary<FieldDef, IntPtr>();
    static readonly List<NativeFldCtl> s_listFldCtl = new List<NativeFldCtl>();

    static unsafe T FromHandle<T>(void * h) where T : class
    {
        return h == null ? null : GCHandle.FromIntPtr((IntPtr)h).Target as T;
    }

    internal static unsafe void * FormCreateGhostFormExP(void * hwndParent, uint uFlags)
    {
        return (void *)GCHandle.ToIntPtr(GCHandle.Alloc(new NativeForm()));
    }

    internal static unsafe int FormDelFormF(_FormS * hForm)
    {
        if (hForm == null)
        {
            return 1;
        }
        GCHandle.FromIntPtr((IntPtr)hForm).Free();
        return 0;
    }

    internal static unsafe void * FormGetActiveFldExP(_FormS * hForm)
    {
        NativeForm form = FromHandle<NativeForm>(hForm);

        return form == null ? null : (void *)form.m_hActiveFld;
    }

    /// <summary>
    /// Selects the field hFld in the form (null unselects); with bFocus the field's controls are
    /// asked to take the focus. 0, or 1 without a form.
    /// </summary>
    internal static unsafe int FormGrpExSelFldF(_FormS * hForm, _FldS * hFld, int iGrp, int iLine, int bFocus, int iReserved, int bNotify)
    {
        NativeForm form = FromHandle<NativeForm>(hForm);

        if (form == null)
        {
            return 1;
        }
        form.m_hActiveFld = (IntPtr)hFld;
        if (hFld != null && bFocus != 0)
        {
            foreach (NativeFldCtl fldCtl in s_listFldCtl.Where(c => c.m_hFld == (IntPtr)hFld).ToArray())
            {
                CtlToRegister ctlReg = DNetGetObjFromHandleP(fldCtl.m_hCtlReg) as CtlToRegister;

                if (ctlReg != null && ctlReg.m_pSetFocusB != null)
                {
                    ctlReg.m_pSetFocusB(hForm, hFld);
                }
            }
        }
        return 0;
    }

    /// <summary>The field of a rowset of the application of this thread, or null.</summary>
    internal static unsafe void * FldFindFldExP(string strRowsetName, string strFldName)
    {
        Application app = Native_Application_GetApplication(false);
        FieldDef fieldDef = app == null ? null : app.FieldDef(strRowsetName, strFldName);
        IntPtr hFld;

        if (fieldDef == null)
        {
            return null;
        }
        lock (s_dictFld)
        {
            if (!s_dictFld.TryGetValue(fieldDef, out hFld))
            {
                hFld = GCHandle.ToIntPtr(GCHandle.Alloc(fieldDef));
                s_dictFld[fieldDef] = hFld;
            }
        }
        return (void *)hFld;
    }

    /// <summary>The index of the field's value in its choices, or uint.MaxValue (-1).</summary>
    internal static unsafe uint FldCnvValToChoiceIndexU(_FldS * hFld)
    {
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);
        ChoiceList choices = fieldDef == null ? null : fieldDef.ChoiceList;
        string strValue = fieldDef == null ? null : fieldDef.Value;

        for (int i = 0; choices != null && i < choices.Count; i++)
        {
            if (choices.GetValue(i) == strValue)
            {
                return (uint)i;
            }
        }
        return uint.MaxValue;
    }

    /// <summary>
    /// Brings the field's value to its stored form: a value with choices must be one of them, else
    /// the message box tells so and 1 is returned.
    /// </summary>
    internal static unsafe int FldFormatValF(void * pReserved1, void * pReserved2, _FldS * hFld)
    {
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);

        if (fieldDef == null)
        {
            return 1;
        }
        if (fieldDef.IsChoiceAvailable && fieldDef.Value.Length > 0 && FldCnvValToChoiceIndexU(hFld) == uint.MaxValue)
        {
            LibMsgBoxU(fieldDef.RowsetDef.Name + "." + fieldDef.Name, "The value '" + fieldDef.Value + "' is not one of the field's choices.", MB_ICONERROR);
            return 1;
        }
        return 0;
    }

    internal static unsafe int FldIsSelectableB(_FldS * hFld)
    {
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);

        return fieldDef != null && fieldDef.IsSelectable ? 1 : 0;
    }

    internal static unsafe CtlType FldGetDefCtlTypeE(_FldS * hFld)
    {
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);

        return fieldDef == null ? CtlType.NOTDEFINED : fieldDef.ControlType;
    }

    /// <summary>The length of the field's longest choice.</summary>
    internal static unsafe uint FldGetMaxChoiceSizeU(_FldS * hFld)
    {
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);
        ChoiceList choices = fieldDef == null ? null : fieldDef.ChoiceList;
        uint uMax = 0;

        for (int i = 0; choices != null && i < choices.Count; i++)
        {
            uMax = Math.Max(uMax, (uint)choices.GetValue(i).Length);
        }
        return uMax;
    }

    /// <summary>The value was changed in a control: every control of the field shows it again.</summary>
    internal static unsafe int FldSetChgF(_FldS * hFld, uint uNotif)
    {
        FldShowValueV(FromHandle<FieldDef>(hFld));
        return 0;
    }

    /// <summary>The field's value was written in the engine: every control of the field shows it again.</summary>
    internal static void FldShowValueV(FieldDef fieldDef)
    {
        foreach (NativeFldCtl fldCtl in s_listFldCtl.Where(c => c.m_fieldDef == fieldDef).ToArray())
        {
            ShowValueV(fldCtl);
        }
    }

    static void ShowValueV(NativeFldCtl fldCtl)
    {
        FieldDef fieldDef = fldCtl.m_fieldDef;
        int iIndex;

        unsafe
        {
            iIndex = (int)FldCnvValToChoiceIndexU((_FldS *)fldCtl.m_hFld);
        }
        fldCtl.m_bShowing = true;
        try
        {
        foreach (Control ctl in fldCtl.m_arrCtls)
        {
            if (ctl is ComboBox && ((ComboBox)ctl).DropDownStyle != ComboBoxStyle.DropDownList && iIndex == -1)
            {
                // A value that is none of the choices stands in the combo's edit part.
                if (ctl.Text != fieldDef.Value)
                {
                    ctl.Text = fieldDef.Value;
                }
            }
            else if (ctl is ListControl)
            {
                ((ListControl)ctl).SelectedIndex = iIndex;
            }
            else if (ctl is RadioButton)
            {
                ((RadioButton)ctl).Checked = Array.IndexOf(fldCtl.m_arrCtls, ctl) == iIndex;
            }
            else if (ctl is CheckBox)
            {
                ((CheckBox)ctl).Checked = iIndex == 1;
            }
            else if (ctl.Text != fieldDef.Value)
            {
                ctl.Text = fieldDef.Value;
            }
        }
        }
        finally
        {
            fldCtl.m_bShowing = false;
        }
    }

    /// <summary>
    /// Builds the controls of a field in the window hwndParent: an edit, a combo or a list with the
    /// field's choices, one radio button a choice, or a check box; lStyle holds the Win32 styles of
    /// the settings. Their notifications go to the registered event handler as WM_COMMAND values
    /// (notification code in the high word of wParam, control index in the low word, window in
    /// lParam), their keys as key-down events. Returns the instance to destroy with FldCtlDestroyF.
    /// </summary>
    internal static unsafe void * FldCtlCreateExP(HWND__ * hwndParent, _FldS * hFld, CtlType eCtlType, int lStyle, bool bBorder, void * hCtlReg, HWND__ *** ppcwndChild, uint * puNbOfCtl)
    {
        Control parent = CtlFromHwnd(hwndParent);
        FieldDef fieldDef = FromHandle<FieldDef>(hFld);
        NativeFldCtl fldCtl = new NativeFldCtl { m_fieldDef = fieldDef, m_hFld = (IntPtr)hFld, m_hCtlReg = (IntPtr)hCtlReg };
        ChoiceList choices = fieldDef == null ? null : fieldDef.ChoiceList;
        List<Control> listCtls = new List<Control>();

        *ppcwndChild = null;
        *puNbOfCtl = 0;
        if (parent == null || fieldDef == null)
        {
            return null;
        }

        switch (eCtlType)
        {
            case CtlType.COMBO:
                {
                    ComboBox combo = new ComboBox();
                    combo.DropDownStyle = (lStyle & 3) == 1 ? ComboBoxStyle.Simple : (lStyle & 3) == 3 ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
                    for (int i = 0; choices != null && i < choices.Count; i++)
                        combo.Items.Add(choices.GetValue(i));
                    // Typing in the edit part, not a pick in the list, whose text is its item's.
                    combo.TextChanged += (s, e) => { if (combo.SelectedIndex == -1 || combo.Text != combo.GetItemText(combo.SelectedItem)) SendCommandV(fldCtl, combo, CBN_EDITCHANGE); };
                    combo.SelectedIndexChanged += (s, e) => SendCommandV(fldCtl, combo, CBN_SELCHANGE);
                    listCtls.Add(combo);
                }
                break;
            case CtlType.LISTBOX:
                {
                    ListBox list = new ListBox();
                    for (int i = 0; choices != null && i < choices.Count; i++)
                        list.Items.Add(choices.GetValue(i));
                    list.SelectedIndexChanged += (s, e) => SendCommandV(fldCtl, list, LBN_SELCHANGE);
                    listCtls.Add(list);
                }
                break;
            case CtlType.RADIO:
                for (int i = 0; choices != null && i < choices.Count; i++)
                {
                    RadioButton radio = new RadioButton { Text = choices.GetValue(i), CheckAlign = (lStyle & 0x20) != 0 ? System.Drawing.ContentAlignment.MiddleRight : System.Drawing.ContentAlignment.MiddleLeft };
                    radio.Click += (s, e) => SendCommandV(fldCtl, radio, BN_CLICKED);
                    listCtls.Add(radio);
                }
                break;
            case CtlType.CHECK:
                {
                    CheckBox check = new CheckBox { Text = fieldDef.Prompt, CheckAlign = (lStyle & 0x20) != 0 ? System.Drawing.ContentAlignment.MiddleRight : System.Drawing.ContentAlignment.MiddleLeft };
                    check.Click += (s, e) => SendCommandV(fldCtl, check, BN_CLICKED);
                    listCtls.Add(check);
                }
                break;
            default:
                {
                    TextBox edit = new TextBox();
                    edit.ReadOnly = eCtlType == CtlType.READONLYEDIT;
                    edit.Multiline = eCtlType == CtlType.MULTILINEEDIT || (lStyle & 0x4) != 0;
                    edit.TextAlign = (lStyle & 0x2) != 0 ? HorizontalAlignment.Right : (lStyle & 0x1) != 0 ? HorizontalAlignment.Center : HorizontalAlignment.Left;
                    edit.HideSelection = (lStyle & 0x100) == 0;
                    edit.ScrollBars = (ScrollBars)(((lStyle & 0x00100000) != 0 ? 1 : 0) | ((lStyle & 0x00200000) != 0 ? 2 : 0));
                    edit.BorderStyle = bBorder ? BorderStyle.Fixed3D : BorderStyle.None;
                    edit.TextChanged += (s, e) => SendCommandV(fldCtl, edit, EN_CHANGE);
                    listCtls.Add(edit);
                }
                break;
        }

        fldCtl.m_arrCtls = listCtls.ToArray();
        fldCtl.m_pcwnd = (IntPtr)@new((uint)(IntPtr.Size * listCtls.Count));
        int iHeight = Math.Max(parent.ClientSize.Height / Math.Max(listCtls.Count, 1), 1);
        for (int i = 0; i < listCtls.Count; i++)
        {
            Control ctl = listCtls[i];
            ctl.SetBounds(0, i * iHeight, parent.ClientSize.Width, listCtls.Count == 1 ? parent.ClientSize.Height : iHeight);
            ctl.KeyDown += (s, e) => SendKeyDownV(fldCtl, e.KeyCode);
            parent.Controls.Add(ctl);
            ((HWND__ **)fldCtl.m_pcwnd)[i] = (HWND__ *)ctl.Handle;
        }
        ShowValueV(fldCtl);
        lock (s_listFldCtl)
        {
            s_listFldCtl.Add(fldCtl);
        }

        *ppcwndChild = (HWND__ **)fldCtl.m_pcwnd;
        *puNbOfCtl = (uint)listCtls.Count;
        return (void *)GCHandle.ToIntPtr(GCHandle.Alloc(fldCtl));
    }

    internal static unsafe int FldCtlDestroyF(void * hInst)
    {
        NativeFldCtl fldCtl = FromHandle<NativeFldCtl>(hInst);

        if (fldCtl == null)
        {
            return 1;
        }
        lock (s_listFldCtl)
        {
            s_listFldCtl.Remove(fldCtl);
        }
        foreach (Control ctl in fldCtl.m_arrCtls)
        {
            ctl.Dispose();
        }
        delete((void *)fldCtl.m_pcwnd);
        GCHandle.FromIntPtr((IntPtr)hInst).Free();
        return 0;
    }

    static unsafe void SendCommandV(NativeFldCtl fldCtl, Control ctl, uint uNotif)
    {
        CtlToRegister ctlReg = DNetGetObjFromHandleP(fldCtl.m_hCtlReg) as CtlToRegister;
        _CtlEventS ev = new _CtlEventS { wParam = (uNotif << 16) | (uint)Array.IndexOf(fldCtl.m_arrCtls, ctl), lParam = (long)ctl.Handle };

        if (!fldCtl.m_bShowing && ctlReg != null && ctlReg.m_pEventHandlerV != null)
        {
            ctlReg.m_pEventHandlerV(_CtlEventE.CTLEVT_COMMAND, &ev);
        }
    }

    static unsafe void SendKeyDownV(NativeFldCtl fldCtl, Keys eKeyCode)
    {
        CtlToRegister ctlReg = DNetGetObjFromHandleP(fldCtl.m_hCtlReg) as CtlToRegister;
        _CtlEventS ev = new _CtlEventS { wParam = (ulong)eKeyCode };

        if (ctlReg != null && ctlReg.m_pEventHandlerV != null)
        {
            ctlReg.m_pEventHandlerV(_CtlEventE.CTLEVT_KEYDOWN, &ev);
        }
    }

    #endregion
}
