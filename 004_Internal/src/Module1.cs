/*
 * Static helpers that connect managed DalteRia wrappers to native code. They find, create or reset
 * the thread's Application and read the settings and info resource set used to start it. They turn
 * GCHandles back into objects and route window messages of subclassed field controls through pre-
 * and post-processing hooks. They manage reference-counted string holders in raw memory, where the
 * helpers read native structs at fixed byte offsets and keep addresses in 32-bit int slots. Module
 * load and unload keep the current failure message in a GCHandle inside a LanguageSupport block
 * and count initializations in uk; yf and yg run the exit callbacks and call ye when that count
 * reaches zero.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;

internal partial class Module1
{
    /// <summary>
    /// Copies the int at byte offset 4 and the byte at offset 8 from s into e, leaving e's first
    /// four bytes untouched. It returns e so the call can be chained like an assignment.
    /// </summary>
    internal static unsafe SCMisSession * vl(SCMisSession * e, SCMisSession * s)
    {
        *(int *)((byte *)e + 4) = *(int *)((byte *)s + 4);
        *((byte *)e + 8) = *((byte *)s + 8);
        return e;
    }

    /// <summary>
    /// Calls abj on e, then frees e only when bit 0 of s is set. For example, s = 1 runs abj and
    /// deletes, while s = 0 only runs abj. The pointer is returned in both cases, so after a delete
    /// the caller must not use it.
    /// </summary>
    internal static unsafe void * vm(SCMisSession * e, uint s)
    {
        abj(e);
        if ((s & 1U) != 0U)
        {
            delete(e);
        }
        return e;
    }

    /// <summary>
    /// Forwards every argument unchanged; because bNewInst is passed by ref, whatever
    /// Native_Application_CreateFromResDisp writes to it reaches the caller.
    /// </summary>
    internal static void vo(global::DalteRia.Application papp, string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName, string strPassword, global::DalteRia.LanguageCode eLanguage, int iOpt, int iTimeToLive, int iWaitTime, ref bool bNewInst, global::DalteRia.ProgStartingEventHandler pProgStartingV)
    {
        Native_Application_CreateFromResDisp(papp, strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, iOpt, iTimeToLive, iWaitTime, ref bNewInst, pProgStartingV);
    }

    /// <summary>
    /// Returns e unchanged without reading or writing through it.
    /// </summary>
    internal static unsafe SCGrpObj * vq(SCGrpObj * e)
    {
        return e;
    }

    /// <summary>
    /// Same shape as vm, with acm in place of abj: bit 0 of s decides whether e is also deleted.
    /// </summary>
    internal static unsafe void * vu(SCGrp * e, uint s)
    {
        acm(e);
        if ((s & 1U) != 0U)
        {
            delete(e);
        }
        return e;
    }

    /// <summary>
    /// Reads the ApplicationNativeInternal attached to app and, on first use, creates one and
    /// attaches it, so later calls for the same app get that same instance back.
    /// </summary>
    internal static global::DalteRia.Internal.ApplicationNativeInternal EnsureApplicationNativeInternal(global::DalteRia.Application app)
    {
        global::DalteRia.Internal.ApplicationNativeInternal applicationNativeInternal = (global::DalteRia.Internal.ApplicationNativeInternal)global::DalteRia.Internal.NativeInterfaceImpl.Utility.GetApplicationNativeInternal(app);
        if (applicationNativeInternal == null)
        {
            applicationNativeInternal = new global::DalteRia.Internal.ApplicationNativeInternal();
            global::DalteRia.Internal.NativeInterfaceImpl.Utility.SetApplicationNativeInternal(app, applicationNativeInternal);
        }
        return applicationNativeInternal;
    }

    /// <summary>
    /// Passes false to SDCallback.DNetInitTaskF and returns its int result as is.
    /// </summary>
    internal static int DNetInitTaskF()
    {
        return SDCallback.DNetInitTaskF(false);
    }

    /// <summary>
    /// Pre-cleanup must finish before final cleanup; both steps receive false, like the init call
    /// above.
    /// </summary>
    internal static void DNetCleanUpTaskV()
    {
        SDCallback.DNetPreCleanUpTaskV(false);
        SDCallback.DNetFinalCleanUpTaskV(false);
    }

    /// <summary>
    /// Wraps four SDCallback methods in delegates and hands them to DLibReloadTask in the order
    /// init, cleanup, begin, end, which is not the order in which they are built.
    /// </summary>
    internal static unsafe void DNetReloadTaskV()
    {
        PDNETINITTASKF init_task;
        PDNETENDRELOADTASK end_task;
        PDNETBEGINRELOADTASK begin_task;
        PDNETCLEANUPTASKV cleanup_task;
        cleanup_task = new PDNETCLEANUPTASKV(SDCallback.DNetCleanUpTaskV);
        begin_task = new PDNETBEGINRELOADTASK(SDCallback.DNetBeginReloadTask);
        end_task = new PDNETENDRELOADTASK(SDCallback.DNetEndReloadTask);
        init_task = new PDNETINITTASKF(SDCallback.DNetInitTaskF);
        DLibReloadTask(init_task, cleanup_task, begin_task, end_task);
    }

    /// <summary>
    /// MarshalAs U1 makes the bool cross the native boundary as a single byte; SetFreezeDesigner
    /// marshals its argument the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetFreezeDesigner()
    {
        return GetFreezeDesignerB();
    }

    internal static void SetFreezeDesigner([MarshalAs(UnmanagedType.U1)] bool bValue)
    {
        SetFreezeDesignerV(bValue);
    }

    /// <summary>
    /// Returns null when the setting cannot be found at any level. With no entry assembly it reads
    /// the legacy AppSettings collection; otherwise it reads only the applicationSettings group of
    /// the exe configuration.
    /// </summary>
    internal static string GetConfigSetting(string strSettingName)
    {
        string text = null;
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly == null)
        {
            text = ConfigurationSettings.AppSettings[strSettingName];
        }
        else
        {
            // ConfigurationUserLevel.None opens the application-level configuration file, so
            // per-user overrides are not consulted.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (configuration != null)
            {
                // The section name is built from the entry assembly's simple name; for an assembly
                // named Sample, the section read is "Sample.Properties.Settings".
                string text2 = entryAssembly.GetName().Name + ".Properties.Settings";
                ConfigurationSectionGroup configurationSectionGroup = configuration.SectionGroups["applicationSettings"];
                if (configurationSectionGroup != null)
                {
                    ClientSettingsSection clientSettingsSection = configurationSectionGroup.Sections[text2] as ClientSettingsSection;
                    if (clientSettingsSection != null)
                    {
                        IEnumerator enumerator = clientSettingsSection.Settings.GetEnumerator();
                        // MoveNext here positions the enumerator on the first element before the
                        // loop. An empty settings collection leaves text null.
                        if (enumerator.MoveNext())
                        {
                            // The loop ends at the first setting whose name matches, ignoring
                            // case, or when the enumerator runs out, so the first of any duplicate
                            // names wins.
                            while (text == null)
                            {
                                SettingElement settingElement = enumerator.Current as SettingElement;
                                if (string.Compare(settingElement.Name, strSettingName, true) == 0)
                                {
                                    // The value is the InnerText of the setting's XML value node,
                                    // so any markup inside it is flattened to plain text.
                                    text = settingElement.Value.ValueXml.InnerText;
                                }
                                if (!enumerator.MoveNext())
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Scans the assembly's manifest resource names, ignoring case, for one equal to
    /// "repppinfo.resources" or containing ".repppinfo.resources", and opens the first match as a
    /// ResourceSet. For example, "Sample.Properties.repppinfo.resources" matches. Returns null when
    /// no name matches.
    /// </summary>
    internal static ResourceSet FindInfoResourceSet(Assembly assem)
    {
        int num = 0;
        ResourceSet resourceSet = null;
        string text = null;
        num = 0;
        string[] manifestResourceNames = assem.GetManifestResourceNames();
        int num2 = manifestResourceNames.Length;
        while (resourceSet == null && num < num2)
        {
            string text2 = manifestResourceNames[num];
            if (string.Compare(text2, "repppinfo.resources", true) == 0 || text2.ToLower().IndexOf(".repppinfo.resources") != -1)
            {
                text = text2;
            }
            // text is set only on a match, and the loop breaks right after, so the ResourceSet is
            // built once, from the first matching name.
            if (text != null)
            {
                resourceSet = new ResourceSet(assem.GetManifestResourceStream(text));
            }
            num++;
            if (resourceSet != null)
            {
                break;
            }
        }
        return resourceSet;
    }

    /// <summary>
    /// Searches in this order: the type's assembly, then the assembly of each base type; then the
    /// entry assembly; then every loaded non-dynamic assembly under the application directory. The
    /// first ResourceSet found is returned, or null.
    /// </summary>
    internal static ResourceSet DNetGetResSetP(Type type)
    {
        // resourceSet has just been set to null, so the check below always passes.
        ResourceSet resourceSet = null;
        if (resourceSet == null)
        {
            while (type != null)
            {
                resourceSet = FindInfoResourceSet(type.Assembly);
                if (resourceSet != null)
                {
                    break;
                }
                type = type.BaseType;
            }
            if (resourceSet == null)
            {
                string text;
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    resourceSet = FindInfoResourceSet(entryAssembly);
                }
                if (resourceSet == null)
                {
                    int num;
                    AppDomain currentDomain = AppDomain.CurrentDomain;
                    // The dynamic directory is preferred; the base directory is used when it is
                    // null or empty. If both are empty, the directory scan is skipped.
                    text = currentDomain.DynamicDirectory;
                    if (text == null || text.Length == 0)
                    {
                        text = currentDomain.BaseDirectory;
                    }
                    if (text != null && text.Length != 0)
                    {
                        Assembly[] assemblies = currentDomain.GetAssemblies();
                        int num2 = assemblies.Length;
                        num = 0;
                        while (num < num2)
                        {
                            entryAssembly = assemblies[num];
                            // Exceptions from reading Location or opening the resources are
                            // swallowed, so one unreadable assembly does not stop the scan of the
                            // rest.
                            try
                            {
                                // Case-insensitive prefix comparison: a directory
                                // "D:\Apps\Sample\" matches an assembly located at
                                // "D:\Apps\Sample\bin\Lib.dll".
                                if (!entryAssembly.IsDynamic && string.Compare(entryAssembly.Location, 0, text, 0, text.Length, true) == 0)
                                {
                                    resourceSet = FindInfoResourceSet(entryAssembly);
                                    if (resourceSet != null)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            num++;
                        }
                    }
                }
            }
        }
        return resourceSet;
    }

    /// <summary>
    /// Turns an IntPtr made by GCHandle.ToIntPtr back into its target. Unlike
    /// DNetGetObjFromHandleP, it does not check bProcessExited.
    /// </summary>
    internal static object vz(IntPtr iHandle)
    {
        GCHandle gCHandle = default(GCHandle);
        gCHandle = GCHandle.FromIntPtr(iHandle);
        return gCHandle.Target;
    }

    /// <summary>
    /// Once bProcessExited is set, the handle is not touched at all and null is returned.
    /// </summary>
    internal static object DNetGetObjFromHandleP(IntPtr iHandle)
    {
        object result;
        if (bProcessExited)
        {
            result = null;
        }
        else
        {
            GCHandle gCHandle = default(GCHandle);
            gCHandle = GCHandle.FromIntPtr(iHandle);
            result = gCHandle.Target;
        }
        return result;
    }

    /// <summary>
    /// Forwards the type and native pointer to Utility.CreateWrapperObject.
    /// </summary>
    internal static global::DalteRia.DalteRiaObject DNetCreateObjectP(Type type, IntPtr pobj)
    {
        return global::DalteRia.Internal.NativeInterfaceImpl.Utility.CreateWrapperObject(type, pobj);
    }

    internal static unsafe object DNetCreateObjectUsingReflectionP(string strClassName, void * pObj)
    {
        global::DalteRia.DalteRiaObject dalteRiaObject = null;
        // The class name is qualified with the DalteRia namespace and the full name of the assembly
        // that holds Application. An unknown name gives null instead of an exception.
        strClassName = (("DalteRia." + strClassName) + ", " + typeof(global::DalteRia.Application).Assembly.FullName);
        // For a name "Field", the lookup string becomes "DalteRia.Field, " followed by the full
        // name of the assembly holding Application.
        Type type = System.Type.GetType(strClassName);
        if (type != null)
        {
            global::System.IntPtr iptr = (IntPtr)pObj;
            dalteRiaObject = global::DalteRia.Internal.NativeInterfaceImpl.Utility.CreateWrapperObject(type, iptr);
        }
        return dalteRiaObject;
    }

    /// <summary>
    /// Passes true to RedirectMsgBox.GetExtraInfo and returns its string.
    /// </summary>
    internal static string Native_Application_GetErrorExtraInfo()
    {
        return RedirectMsgBox.GetExtraInfo(true);
    }

    internal static global::DalteRia.ThreadingMode Native_Application_GetThreadingMode()
    {
        return LibGetThreadingModeE();
    }

    /// <summary>
    /// Only modes whose int value is 0 or 1 are accepted; any other value throws ParamException
    /// carrying that value and the parameter name.
    /// </summary>
    internal static void Native_Application_SetThreadingMode(global::DalteRia.ThreadingMode eThreadingMode)
    {
        if ((int)eThreadingMode >= 0 && (int)eThreadingMode <= 1)
        {
            // A nonzero result from LibSetThreadingModeF is raised as OtherErrException carrying
            // that code.
            int num = LibSetThreadingModeF(eThreadingMode);
            if (num != 0)
            {
                throw new global::DalteRia.OtherErrException("Already in a Rep++ method.", num, 0);
            }
        }
        else
        {
            throw new global::DalteRia.ParamException("Bad threading mode", 0, (int)eThreadingMode, 0, "eThreadingMode");
        }
    }

    /// <summary>
    /// Each of the four MemTrace methods forwards to a single native routine, with no arguments and
    /// no checks.
    /// </summary>
    internal static void Native_Application_MemTraceDumpStat()
    {
        MemDumpStatV();
    }

    internal static void Native_Application_MemTraceMarkStart()
    {
        MemDumpMarkStartV();
    }

    internal static void Native_Application_MemTraceMarkEnd()
    {
        MemDumpMarkEndV();
    }

    internal static void Native_Application_MemTraceDump()
    {
        MemDumpIntervalV();
    }

    /// <summary>
    /// Passes false to the bool overload; the design-time path passes true instead.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_GetApplication()
    {
        return Native_Application_GetApplication(false);
    }

    /// <summary>
    /// Creates from the profile with no names, no service provider, no resource set and the design
    /// flag false, passing the language, the old application and the handler through.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_CreateFromRes(global::DalteRia.LanguageCode eLanguage, global::DalteRia.Application appOld, global::DalteRia.ProgStartingEventHandler delProgStarting)
    {
        return CreateApplicationFromProfile(null, null, null, false, eLanguage, appOld, delProgStarting);
    }

    /// <summary>
    /// Reads connection settings from the design-time resource set, then reuses, resets or creates
    /// the thread's Application. Returns null when the designer is frozen. With bProjectAlt false,
    /// it also returns null when SysName or PrgName is empty. With bProjectAlt true, whatever
    /// Native_Application_GetApplication(true) returned is handed back unchanged.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_GetApplicationForDesign(IServiceProvider sp, [MarshalAs(UnmanagedType.U1)] bool bWPF)
    {
        bool flag;
        string text;
        string text2;
        string text3;
        string text4;
        string text5;
        string text6;
        global::DalteRia.LanguageCode eLanguage;
        bool bProjectAlt;
        ResourceSet resDispForDesign = global::DalteRia.Internal.DTEHelper.GetResXSet(sp, out bProjectAlt);
        if (resDispForDesign != null)
        {
            // GetString is called with ignoreCase true, so key case does not matter; a missing key
            // gives null.
            text = resDispForDesign.GetString("PrgName", true);
            text2 = resDispForDesign.GetString("SysName", true);
            text3 = resDispForDesign.GetString("ConnName", true);
            text4 = resDispForDesign.GetString("UserName", true);
            text5 = resDispForDesign.GetString("Pwd", true);
            string s = resDispForDesign.GetString("Language", true);
            // PromptLogin is read but its value is discarded.
            resDispForDesign.GetString("PromptLogin", true);
            // int.Parse throws when Language is missing or is not a number.
            eLanguage = (global::DalteRia.LanguageCode)int.Parse(s);
            text6 = resDispForDesign.GetString("DataConnName", true);
        }
        else
        {
            // Without a resource set, all six strings are empty, so the name check below fails and
            // no new application is created.
            text5 = text4 = text3 = text2 = text = text6 = "";
            eLanguage = default(global::DalteRia.LanguageCode);
        }
        global::DalteRia.Application app;
        // A frozen designer returns null without touching the thread's current application.
        if (GetFreezeDesignerB())
        {
            app = null;
        }
        else
        {
            app = Native_Application_GetApplication(true);
            if (!bProjectAlt)
            {
                // flag is true only when both SysName and PrgName are non-empty.
                if (text2 != null && text2.Length > 0 && text != null && text.Length > 0)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                if (app != null)
                {
                    if (app.IsProgramStarted())
                    {
                        // A started application that matches all the settings is reused as is. Any
                        // other started application is reset, after the resetting notification
                        // when there is a service provider or bWPF is set.
                        if (flag && app.IsThisInstance(text2, text, text3, text4, text5, eLanguage, 4096, text6))
                        {
                            return app;
                        }
                        if (sp != null || bWPF)
                        {
                            global::DalteRia.InitNotification.OnDalteRiaResetting(sp);
                        }
                        Native_Application_Reset();
                    }
                    // A started application that was reset, or one that was never started, is
                    // dropped here, and the thread slot is cleared before any new one is created;
                    // an unstarted application is not reset first.
                    app = null;
                    Thread.SetData(global::DalteRia.Internal.ApplicationNativeInternal.m_appSlot, null);
                }
                if (flag)
                {
                    // Creation passes the resource set and the design flag true, with the default
                    // language and no old application or handler.
                    app = CreateApplicationFromProfile(null, sp, resDispForDesign, true, default(global::DalteRia.LanguageCode), null, null);
                    if (app != null)
                    {
                        // The initialized notification fires only for a newly created application,
                        // and only when there is a service provider or bWPF is set.
                        if (sp != null || bWPF)
                        {
                            global::DalteRia.InitNotification.OnDalteRiaInitialized(sp);
                        }
                    }
                }
            }
        }
        return app;
    }

    /// <summary>
    /// Passes bWPF as false, so notifications depend on sp being non-null.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_GetApplicationForDesign(IServiceProvider sp)
    {
        return Native_Application_GetApplicationForDesign(sp, false);
    }

    /// <summary>
    /// The parameterless overload passes bWPF as true, so notifications still fire with a null
    /// provider.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_GetApplicationForDesign()
    {
        return Native_Application_GetApplicationForDesign(null, true);
    }

    /// <summary>
    /// If the thread already has an application, it is made the thread's application and returned,
    /// and every other argument is ignored; bNew is not written in that case. Otherwise a new
    /// Application is constructed, which sets bNew through out.
    /// </summary>
    internal static global::DalteRia.Application Native_Application_OpenFromPool(string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName, string strPassword, global::DalteRia.LanguageCode eLanguage, int iOpt, int iTimeToLive, int iWaitTime, ref bool bNew, global::DalteRia.ProgStartingEventHandler delProgStarting)
    {
        global::DalteRia.Application application = Native_Application_GetApplication();
        if (application != null)
        {
            SetThreadApplication(application);
            return application;
        }
        return new global::DalteRia.Application(strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, iOpt, iTimeToLive, iWaitTime, out bNew, delProgStarting);
    }

    /// <summary>
    /// Any nonzero native result becomes true and zero becomes false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Native_Application_CloseAll(int iTimeOut)
    {
        int num;
        if (DNetResDispCloseAllB(iTimeOut) == 0)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return num != 0;
    }

    /// <summary>
    /// Passes the container as a raw pointer, with the constant 2 as the second argument, and
    /// returns the form pointer as an IntPtr.
    /// </summary>
    internal static unsafe IntPtr Native_Field_CreateGhostForm(IntPtr container)
    {
        return (IntPtr)FormCreateGhostFormExP((void *)container, 2U);
    }

    /// <summary>
    /// Casts the handle back to the form struct pointer; the int result of FormDelFormF is
    /// discarded.
    /// </summary>
    internal static unsafe void Native_Field_DeleteGhostForm(IntPtr ghostForm)
    {
        FormDelFormF((_FormS *)(void *)ghostForm);
    }

    /// <summary>
    /// Negative HRESULTs are raised through _com_issue_error; zero and positive values, for example
    /// 1, return normally.
    /// </summary>
    internal static void wc(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// Copies the data pointer from s into e and increments the reference count at offset 8 of the
    /// shared block, so both holders point at the same data.
    /// </summary>
    [SpecialName]
    internal static unsafe _bstr_t * wd(_bstr_t * e, _bstr_t * s)
    {
        int num = *(int *)s;
        *(int *)e = num;
        if (num != 0)
        {
            InterlockedIncrement((int *)(num + 8));
        }
        return e;
    }

    internal static unsafe _bstr_t * wd(_bstr_t * e, sbyte * s)
    {
        // The 12-byte block holds the string pointer at offset 0, a second pointer at offset 4
        // (starting at zero) and a reference count at offset 8 (starting at one).
        _bstr_t.Data_t * data_t = (_bstr_t.Data_t *)@new(12U);
        bool flag = false;
        _bstr_t.Data_t * data;
        try
        {
            if (data_t != null)
            {
                *(int *)((byte *)data_t + 4) = 0;
                *(int *)((byte *)data_t + 8) = 1;
                *(int *)data_t = acq(s);
                data = data_t;
            }
            else
            {
                data = null;
            }
            flag = true;
        }
        finally
        {
            // flag stays false only if something in the try threw, for example acq; then the
            // half-built block is deleted before the exception continues.
            if (!flag)
            {
                delete((void *)data_t);
            }
        }
        *(int *)e = (int)data;
        // e is assigned before the check, so on allocation failure it holds null when the error is
        // raised.
        if (data == null)
        {
            _com_issue_error(-2147024882);
        }
        return e;
    }

    /// <summary>
    /// Drops this holder's reference through wk and zeroes the slot, so a second call does nothing.
    /// wh has the same body.
    /// </summary>
    internal static unsafe void we(_bstr_t * e)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            wk((_bstr_t.Data_t *)num);
            *(int *)e = 0;
        }
    }

    /// <summary>
    /// Adds a reference to the shared block without changing the slot; a null slot is left alone.
    /// </summary>
    internal static unsafe void wg(_bstr_t * e)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            InterlockedIncrement((int *)(num + 8U));
        }
    }

    internal static unsafe void wh(_bstr_t * e)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            wk((_bstr_t.Data_t *)num);
            *(int *)e = 0;
        }
    }

    /// <summary>
    /// Initializes a block in place with a count of one and a zero second pointer, like the
    /// allocating overload of wd but without allocation or a failure check.
    /// </summary>
    internal static unsafe _bstr_t.Data_t * wi(_bstr_t.Data_t * e, sbyte * s)
    {
        *(int *)((byte *)e + 4) = 0;
        *(int *)((byte *)e + 8) = 1;
        *(int *)e = acq(s);
        return e;
    }

    /// <summary>
    /// Returns the count read back after the increment, which another thread may already have
    /// changed.
    /// </summary>
    internal static unsafe uint wj(_bstr_t.Data_t * e)
    {
        int * refCount = (int *)((byte *)e + 8);
        InterlockedIncrement(refCount);
        return (uint)(*refCount);
    }

    /// <summary>
    /// Returns the count after the decrement. At zero it frees the string at offset 0 with
    /// SysFreeString, passes a nonzero offset-4 pointer to abg, and deletes the block; for example,
    /// a count of 2 becomes 1 and nothing is freed.
    /// </summary>
    internal static unsafe uint wk(_bstr_t.Data_t * e)
    {
        uint num = (uint)InterlockedDecrement((int *)((byte *)e + 8));
        if (num == 0U && e != null)
        {
            uint num2 = (uint)(*(int *)e);
            if (num2 != 0U)
            {
                SysFreeString(num2);
            }
            uint num3 = (uint)(*(int *)((byte *)e + 4));
            if (num3 != 0U)
            {
                abg(num3);
            }
            delete((void *)e);
        }
        return num;
    }

    /// <summary>
    /// Frees the two owned pointers, then deletes the block only when bit 0 of size is set, the
    /// same flag convention as vm and vu.
    /// </summary>
    internal static unsafe void * wl(_bstr_t.Data_t * e, uint size)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            SysFreeString(num);
        }
        uint num2 = (uint)(*(int *)((byte *)e + 4));
        if (num2 != 0U)
        {
            abg(num2);
        }
        if ((size & 1U) != 0U)
        {
            delete((void *)e);
        }
        return e;
    }

    /// <summary>
    /// Returns the address of the string slot at offset 0, which is also the block's own address.
    /// </summary>
    internal static unsafe char ** wm(_bstr_t.Data_t * e)
    {
        return (char **)e;
    }

    internal static unsafe void * wn(uint sz)
    {
        return @new(sz);
    }

    /// <summary>
    /// Frees the owned string and the offset-4 pointer without clearing them and without freeing
    /// the block itself; wp has the same body.
    /// </summary>
    internal static unsafe void wo(_bstr_t.Data_t * e)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            SysFreeString(num);
        }
        uint num2 = (uint)(*(int *)((byte *)e + 4));
        if (num2 != 0U)
        {
            abg(num2);
        }
    }

    internal static unsafe void wp(_bstr_t.Data_t * e)
    {
        uint num = (uint)(*(int *)e);
        if (num != 0U)
        {
            SysFreeString(num);
        }
        uint num2 = (uint)(*(int *)((byte *)e + 4));
        if (num2 != 0U)
        {
            abg(num2);
        }
    }

    /// <summary>
    /// The destination is initialized as an empty variant first, so VariantCopy does not try to
    /// clear uninitialized memory; a negative result is raised.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t * wq(_variant_t * e, _variant_t * varSrc)
    {
        VariantInit((tagVARIANT *)(e));
        int num = VariantCopy((tagVARIANT *)(e), (tagVARIANT *)(varSrc));
        if (num < 0)
        {
            _com_issue_error(num);
        }
        return e;
    }

    /// <summary>
    /// Calls RDCloseResDispF(0) and discards its result.
    /// </summary>
    internal static unsafe void DNetForceResDispDllLoadv()
    {
        RDCloseResDispF(0);
    }

    /// <summary>
    /// The original procedure runs only when PreProcessHookedMsg lets the message through and a
    /// saved child procedure exists. If not, 0 is returned. PostProcessHookedMsg sees the result
    /// afterward and may change it.
    /// </summary>
    internal static unsafe int SubClassControlL(HWND__ * hWnd, uint iMsg, uint wParam, int lParam)
    {
        int result = 0;
        // The field is found from the parent window of hWnd. Messages for a window whose parent is
        // not a DalteRiaField are swallowed and return 0.
        global::DalteRia.DalteRiaField dalteRiaField = Control.FromChildHandle((IntPtr)(void *)GetParent(hWnd)) as global::DalteRia.DalteRiaField;
        if (dalteRiaField != null)
        {
            global::DalteRia.Internal.DalteRiaFieldHelper dalteRiaFieldHelper = dalteRiaField.m_helper as global::DalteRia.Internal.DalteRiaFieldHelper;
            // false marks a plain control, while the two combo handlers pass true.
            if (PreProcessHookedMsg(hWnd, false, iMsg, ref wParam, lParam, ref result) && dalteRiaFieldHelper.m_lChildWndProc != IntPtr.Zero)
            {
                result = CallWindowProcA((void *)dalteRiaFieldHelper.m_lChildWndProc, hWnd, iMsg, wParam, lParam);
                PostProcessHookedMsg(hWnd, false, iMsg, ref wParam, lParam, ref result);
            }
        }
        return result;
    }

    internal static unsafe int SubClassComboL(HWND__ * hWnd, uint iMsg, uint wParam, int lParam)
    {
        int result = 0;
        global::DalteRia.DalteRiaField dalteRiaField = Control.FromChildHandle((IntPtr)(void *)GetParent(hWnd)) as global::DalteRia.DalteRiaField;
        if (dalteRiaField != null)
        {
            global::DalteRia.Internal.DalteRiaFieldHelper dalteRiaFieldHelper = dalteRiaField.m_helper as global::DalteRia.Internal.DalteRiaFieldHelper;
            // Same flow as SubClassControlL, but it uses the first combo child procedure saved on
            // the field's helper.
            if (PreProcessHookedMsg(hWnd, true, iMsg, ref wParam, lParam, ref result) && dalteRiaFieldHelper.m_lFirstCmbChildWndProc != IntPtr.Zero)
            {
                result = CallWindowProcA((void *)dalteRiaFieldHelper.m_lFirstCmbChildWndProc, hWnd, iMsg, wParam, lParam);
                // For message values 258 and 256, the whole window is invalidated with its
                // background erased after the original procedure runs and before post-processing.
                if (iMsg == 258U || iMsg == 256U)
                {
                    InvalidateRect(hWnd, null, 1);
                }
                PostProcessHookedMsg(hWnd, true, iMsg, ref wParam, lParam, ref result);
            }
        }
        return result;
    }

    internal static unsafe int SubClassSecComboL(HWND__ * hWnd, uint iMsg, uint wParam, int lParam)
    {
        int result = 0;
        // Unlike the other two handlers, PreProcessHookedMsg runs here even when the parent is not
        // a field. No post-processing with PostProcessHookedMsg follows.
        if (PreProcessHookedMsg(hWnd, true, iMsg, ref wParam, lParam, ref result))
        {
            global::DalteRia.DalteRiaField dalteRiaField = Control.FromChildHandle((IntPtr)(void *)GetParent(hWnd)) as global::DalteRia.DalteRiaField;
            if (dalteRiaField != null)
            {
                global::DalteRia.Internal.DalteRiaFieldHelper dalteRiaFieldHelper = dalteRiaField.m_helper as global::DalteRia.Internal.DalteRiaFieldHelper;
                // If there is no saved second combo procedure, result keeps whatever
                // PreProcessHookedMsg wrote into it.
                if (dalteRiaFieldHelper.m_lSecCmbChildWndProc != IntPtr.Zero)
                {
                    result = CallWindowProcA((void *)dalteRiaFieldHelper.m_lSecCmbChildWndProc, hWnd, iMsg, wParam, lParam);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// True when __native_dllmain_reason is anything but uint.MaxValue.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool wx()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return num != 0;
    }

    /// <summary>
    /// True only when the recorded reason equals 1; wz tests for 0 instead.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool wy()
    {
        return __native_dllmain_reason == 1U;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool wz()
    {
        return __native_dllmain_reason == 0U;
    }

    /// <summary>
    /// True when __native_vcclrit_reason is anything but uint.MaxValue.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xa()
    {
        int num;
        if (__native_vcclrit_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return num != 0;
    }

    /// <summary>
    /// Returns true when the DllMain reason is uint.MaxValue or any vcclrit reason is recorded.
    /// Otherwise it returns true unless the DllMain reason is 0 or 1; for example, reason 2 gives
    /// true and reason 1 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xb()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        int num;
        if (__native_dllmain_reason != 1U && __native_dllmain_reason != 0U)
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        return num != 0;
    }

    /// <summary>
    /// Always throws, keeping both the primary exception and the one that occurred while handling
    /// it.
    /// </summary>
    internal static void xc(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Both overloads always throw ModuleLoadException; the second also keeps the inner exception.
    /// </summary>
    internal static void xd(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void xd(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the list that ModuleUninitializer runs.
    /// </summary>
    internal static void xe(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe Guid xf(_GUID * guid)
    {
        // Reads the standard GUID layout: a 32-bit value at offset 0, 16-bit values at offsets 4
        // and 6, and eight single bytes at offsets 8 through 15.
        Guid result = new Guid((uint)(*(int *)guid), *(ushort *)((byte *)guid + 4), *(ushort *)((byte *)guid + 6), *((byte *)guid + 8), *((byte *)guid + 9), *((byte *)guid + 10), *((byte *)guid + 11), *((byte *)guid + 12), *((byte *)guid + 13), *((byte *)guid + 14), *((byte *)guid + 15));
        return result;
    }

    /// <summary>
    /// The cookie is ignored and 0 is always returned.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int xi(void * cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xl()
    {
        int num;
        // True when xj() holds and uh is false, or when xk() holds, uj is false and native startup
        // is still uninitialized.
        if ((xj() && !uh) || (xk() && !uj && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        return num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xm()
    {
        return ui;
    }

    /// <summary>
    /// xo, xp and xq clear tz, tp and tu. Clearing tp re-arms the Interlocked.Exchange test in yf.
    /// </summary>
    internal static void xo()
    {
        tz = 0;
    }

    internal static void xp()
    {
        tp = 0;
    }

    internal static void xq()
    {
        tu = false;
    }

    /// <summary>
    /// xr, xs, xt and xu each set one progress state field back to Neither.
    /// </summary>
    internal static void xr()
    {
        uc = b.Progress.State.Neither;
    }

    internal static void xs()
    {
        tx = b.Progress.State.Neither;
    }

    internal static void xt()
    {
        uf = b.Progress.State.Neither;
    }

    internal static void xu()
    {
        ts = b.Progress.State.Neither;
    }

    [SecurityCritical]
    internal static unsafe void xw(b.LanguageSupport * languageSupport)
    {
        // The message is stored before xn runs, so a failure inside xn is reported with this text
        // when yn reads it back.
        ym((hj *)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        xn();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void ya(b.LanguageSupport * languageSupport)
    {
        // Sets the failure message for this step, then registers yf to run when the module is
        // uninitialized.
        ym((hj *)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        xe(new EventHandler(yf));
    }

    [SecurityCritical]
    internal static void yc()
    {
        // Runs _app_exit_callback.
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int yd(void * cookie)
    {
        // Runs the exit callback and clears uh. Only when us is set does it also run _cexit, mark
        // native startup as uninitialized and clear us; uj is cleared in every case.
        _exit_callback();
        uh = false;
        if (us)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            us = false;
        }
        uj = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void yf(object source, EventArgs arguments)
    {
        // Runs only when tz is nonzero and this caller is the first to swap tp from 0 to 1, so
        // repeated unload events do the work once.
        if (tz != 0 && Interlocked.Exchange(ref tp, 1) == 0)
        {
            // The decrement happens before yc, and ye follows only if this call took uk to zero;
            // for example, uk going from 2 to 1 runs yc but skips ye.
            bool flag = Interlocked.Decrement(ref uk) == 0;
            yc();
            if (flag)
            {
                ye();
            }
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void yg(b.LanguageSupport * languageSupport, Exception innerException)
    {
        // Undoes a counted initialization the same way yf does, but without the tz and tp checks.
        try
        {
            bool flag = Interlocked.Decrement(ref uk) == 0;
            yc();
            if (flag)
            {
                ye();
            }
        }
        catch (Exception ex)
        {
            // Any failure during this cleanup, whether an Exception or some other thrown object,
            // is rethrown through xc together with the original load failure.
            xc(innerException, ex);
        }
        catch
        {
            xc(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe b.LanguageSupport * yh(b.LanguageSupport * languageSupport)
    {
        // Allocates the message handle slot inside the block; yi frees it again.
        yk((hj *)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal static unsafe void yi(b.LanguageSupport * languageSupport)
    {
        yl((hj *)languageSupport);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void yj(b.LanguageSupport * languageSupport)
    {
        bool flag = false;
        // The increment and setting flag sit in an empty try's finally inside a constrained
        // region, so an asynchronous exception cannot separate the two.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            ym((hj *)languageSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref uk);
                flag = true;
            }
            // Any exception from yb reaches the handlers below with flag true, so the increment is
            // undone.
            yb(languageSupport);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                // Cleanup runs only if uk was actually incremented; then ModuleLoadException is
                // thrown with whatever message the failing step last stored.
                yg(languageSupport, ex);
            }
            xd(yn((hj *)languageSupport), ex);
        }
        catch
        {
            if (flag)
            {
                yg(languageSupport, null);
            }
            xd(yn((hj *)languageSupport), null);
        }
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe hj * yk(hj * e)
    {
        // Allocates a normal GCHandle with a null target and stores its pointer value as a 32-bit
        // int in the first four bytes of e.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int *)e = (int)intPtr.ToPointer();
        return e;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void yl(hj * e)
    {
        // Frees the handle stored by yk and zeroes the slot. It must be paired with exactly one
        // yk.
        IntPtr obj = new IntPtr(*(int *)e);
        GCHandle gCHandle = (GCHandle)obj;
        gCHandle.Free();
        *(int *)e = 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe hj * ym(hj * e, string message)
    {
        IntPtr obj = new IntPtr(*(int *)e);
        GCHandle gCHandle = (GCHandle)obj;
        // Replaces the target of the existing handle, so recording a new message allocates no
        // handle.
        gCHandle.Target = message;
        return e;
    }

    [SecuritySafeCritical]
    internal static unsafe string yn(hj * e)
    {
        IntPtr obj = new IntPtr(*(int *)e);
        GCHandle gCHandle = (GCHandle)obj;
        // Returns null if no message was ever stored with ym.
        return (string)gCHandle.Target;
    }

    [SpecialName]
    internal static unsafe std._Exception_ptr * yq(std._Exception_ptr * e, std._Exception_ptr * _Rhs)
    {
        // Copies the exception pointer through __ExceptionPtrCopy and returns e.
        __ExceptionPtrCopy((void *)e, (void *)_Rhs);
        return e;
    }

    internal static unsafe char * wmemcpy(char * _S1, char * _S2, uint _N)
    {
        // The count is in 16-bit chars, so the byte length is the count shifted left by one; for
        // example, 5 chars copy 10 bytes. yr behaves the same.
        return (char *)memcpy((void *)_S1, (void *)_S2, _N << 1);
    }

    internal static unsafe char * wmemmove(char * _S1, char * _S2, uint _N)
    {
        // Uses memmove, so overlapping ranges are copied correctly; ys behaves the same.
        return (char *)memmove((void *)_S1, (void *)_S2, _N << 1);
    }

    internal static unsafe char * yr(char * _First1, char * _First2, uint _Count)
    {
        return (char *)memcpy((void *)_First1, (void *)_First2, _Count << 1);
    }

    internal static unsafe char * ys(char * _First1, char * _First2, uint _Count)
    {
        return (char *)memmove((void *)_First1, (void *)_First2, _Count << 1);
    }

    /// <summary>
    /// Copies a single 16-bit char from _Right to _Left.
    /// </summary>
    internal static unsafe void yt(char * _Left, char * _Right)
    {
        *((ushort *)_Left) = *((ushort *)_Right);
    }

    [SpecialName]
    internal static unsafe std._Iterator_base12 * yu(std._Iterator_base12 * e, std._Iterator_base12 * _Right)
    {
        *(int *)e = 0;
        *(int *)((byte *)e + 4) = 0;
        yv(e, _Right);
        return e;
    }

    /// <summary>
    /// Empty body; nothing is released.
    /// </summary>
    internal static unsafe void yx(std._Iterator_base12 * e)
    {
    }

    [SpecialName]
    internal static unsafe std.ay * yy(std.ay * e, std.ay * s)
    {
        // Returns e without copying anything from s.
        return e;
    }

    internal static unsafe void za(std.runtime_error * e)
    {
        // Passes the runtime_error pointer on to abe as a std.exception pointer.
        abe((std.exception *)e);
    }

    [SpecialName]
    internal static unsafe std.locale * zc(std.locale * e, std.locale * _Right)
    {
        // Copies the first word of _Right into e and passes that value to acu before returning e.
        int num = *(int *)_Right;
        *(int *)e = num;
        acu(num);
        return e;
    }
}
