/*
 * Finds the project the current DTE automation session is working on, then reads or creates the
 * DalteRiaInfo.resx resource file in it. Every call on the COM objects is late-bound through
 * InvokeMember. The DTE object is looked up once per process and cached. A project comes either
 * from an IServiceProvider, through its EnvDTE.ProjectItem service, or, when no provider is given,
 * from the active document or the active solution projects. Each helper catches its own exceptions
 * and reports through bDTEFailed whether the exception carried the COM error that IsDTEFailure
 * checks for. Callers use that flag to fall back on cached results: the last project name, or the
 * resource path kept in SDProjectInfo.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace DalteRia.Internal
{
    partial class DTEHelper
    {
        /// <summary>
        /// DTE object cached by GetDTE. It stays null when the lookup found nothing.
        /// </summary>
        private static Object m_pDTE = null;
        /// <summary>
        /// Set by the first GetDTE call, so the lookup runs only once. After a failed lookup GetDTE
        /// keeps returning null.
        /// </summary>
        private static bool m_bDTEInit = false;
        /// <summary>
        /// EnvDTE.ProjectItem type, resolved from its assembly-qualified name on first use.
        /// </summary>
        private static Type m_pDTEProjItemType = null;
        /// <summary>
        /// Last name GetActiveProjectName returned while DTE calls succeeded. It is handed back
        /// instead whenever a DTE call fails.
        /// </summary>
        private static string m_strLastProjectName = null;

        private static void LogException(String strFuncName, Exception ex)
        {
        }

        /// <summary>
        /// Follows ActiveDocument, then its ProjectItem, then ContainingProject. It returns null
        /// when any step yields null, for example when no document is open or the document belongs
        /// to no project.
        /// </summary>
        private static Object GetProjectFromActiveDocument(Object dte, out bool bDTEFailed)
        {
            Object pActiveDoc, pProject = null;
            // Empty argument array used for the property reads below.
            Object[] pParams = { };
            bDTEFailed = false;

            try
            {
                pActiveDoc = dte.GetType().InvokeMember("ActiveDocument",
                            BindingFlags.GetProperty,
                            null, dte, pParams);

                if (pActiveDoc != null)
                {
                    // Get an instance of the currently selected document's
                    // project item.
                    pActiveDoc = pActiveDoc.GetType().InvokeMember("ProjectItem",
                                BindingFlags.GetProperty,
                                null, pActiveDoc, pParams);

                    if (pActiveDoc != null)
                    {
                        // Get the prject associated with the project item from above.
                        pActiveDoc = pActiveDoc.GetType().InvokeMember("ContainingProject",
                                    BindingFlags.GetProperty,
                                    null, pActiveDoc, pParams);

                        if (pActiveDoc != null)
                            pProject = pActiveDoc;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and null is returned. bDTEFailed tells the caller
                // whether this was the specific DTE COM failure rather than an ordinary lookup
                // failure.
                LogException("GetProjectFromActiveDocument", ex);
                bDTEFailed = IsDTEFailure(ex);
            }

            return pProject;
        }

        /// <summary>
        /// Returns the first entry of ActiveSolutionProjects whose Kind differs from the given GUID
        /// string. A Kind that is not a string reads as null and also counts as different. The
        /// result is null when the array is missing or empty.
        /// </summary>
        private static Object GetProjectFromActiveSolutionProject(Object dte, out bool bDTEFailed)
        {
            Object pSolProj, pProject = null;
            Object[] pParams = { };
            Array pArrSolProjs;
            bDTEFailed = false;

            try
            {
                pArrSolProjs = dte.GetType().InvokeMember("ActiveSolutionProjects",
                                BindingFlags.GetProperty,
                                null, dte, pParams) as System.Array;

                if (pArrSolProjs != null && pArrSolProjs.Length > 0)
                {
                    foreach (Object pSolProjS in pArrSolProjs)
                    {
                        if ((pSolProjS.GetType().InvokeMember("Kind", BindingFlags.GetProperty,
                            null, pSolProjS, pParams) as String) != "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}")
                        {
                            pProject = pSolProjS;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("GetProjectFromActiveSolutionProject", ex);
                bDTEFailed = IsDTEFailure(ex);
            }

            return pProject;
        }

        private static Object GetProjectFromServiceProvider(IServiceProvider sp, out bool bDTEFailed)
        {
            Object pDTEProjItem = null, pProject = null;
            Exception pEMain = null;
            bDTEFailed = false;

            // Type.GetType returns null instead of throwing when the assembly cannot be loaded. A
            // null result is not cached, so resolution is tried again on every call.
            if (m_pDTEProjItemType == null)
            {
                m_pDTEProjItemType = Type.GetType("EnvDTE.ProjectItem, EnvDTE, " +
                        "Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            }

            // The provider is asked for the project item itself. A null service yields a null
            // project with bDTEFailed left false.
            if (m_pDTEProjItemType != null)
                pDTEProjItem = sp.GetService(m_pDTEProjItemType);

            if (pDTEProjItem != null)
            {
                Object[] pParams = { };

                try
                {
                    pProject = pDTEProjItem.GetType().InvokeMember("ContainingProject",
                                    BindingFlags.GetProperty,
                                    null, pDTEProjItem, pParams);
                }
                catch (Exception ex)
                {
                    pEMain = ex;
                    LogException("GetProjectFromServiceProvider", pEMain);
                    bDTEFailed = IsDTEFailure(pEMain);
                }
            }

            return pProject;
        }

        /// <summary>
        /// Reads Properties.Item("FullPath").Value. The result is null when any object along the
        /// way is null or when Value is not a string.
        /// </summary>
        private static string GetProjectFullPath(Object proj, out bool bDTEFailed)
        {
            Object pProps, pItem;
            Object[] pParams = { };
            Object[] pParamName;
            string strFullName = null;
            bDTEFailed = false;

            pParamName = new Object[1];

            try
            {
                pProps = proj.GetType().InvokeMember("Properties",
                            BindingFlags.GetProperty,
                            null, proj, pParams);

                if (pProps != null)
                {
                    pParamName[0] = "FullPath";

                    pItem = pProps.GetType().InvokeMember("Item",
                                BindingFlags.InvokeMethod,
                                null, pProps, pParamName);

                    if (pItem != null)
                    {
                        strFullName = pItem.GetType().InvokeMember("Value",
                                        BindingFlags.GetProperty,
                                        null, pItem, pParams) as string;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("GetProjectFullPath", ex);
                bDTEFailed = IsDTEFailure(ex);
            }

            return strFullName;
        }

        /// <summary>
        /// Depth-first search of a ProjectItems collection and all its nested collections for an
        /// item whose Name equals strName, ignoring case. It returns that item's FullPath property
        /// from the first match, or null when nothing matches.
        /// </summary>
        private static string FindProjectItemByName(Object projItems, string strName, out bool bDTEFailed)
        {
            Object pItem, pChildItems;
            int i;
            string strFullName = null, strItemName;
            bDTEFailed = false;

            Object[] pParams = { };
            Object[] pLocParam = { null };

            try
            {
                int piCount = (int)projItems.GetType().InvokeMember("Count",
                                BindingFlags.GetProperty,
                                null, projItems, pParams);

                // ProjectItems.Item is indexed from 1, so the loop runs from 1 up to and including
                // Count.
                for (i = 1; i <= piCount; i++)
                {
                    pLocParam[0] = i;

                    pItem = projItems.GetType().InvokeMember("Item",
                                BindingFlags.InvokeMethod,
                                null, projItems, pLocParam);

                    if (pItem != null)
                    {
                        strItemName = pItem.GetType().InvokeMember("Name",
                                        BindingFlags.GetProperty,
                                        null, pItem, pParams) as string;

                        if (strItemName != null && String.Compare(strItemName, strName, true) == 0)
                        {
                            // The match's path is read through GetPropertyValue, which sets
                            // bDTEFailed from its own call.
                            strFullName = GetPropertyValue(pItem, "FullPath", out bDTEFailed);
                            break;
                        }
                        else
                        {
                            pChildItems = pItem.GetType().InvokeMember("ProjectItems",
                                        BindingFlags.GetProperty,
                                        null, pItem, pParams);

                            if (pChildItems != null)
                            {
                                // A non-null result from a nested collection ends the loop at this
                                // level too, so the first match found deepest is passed straight
                                // back up.
                                strFullName = FindProjectItemByName(pChildItems, strName, out bDTEFailed);

                                if (strFullName != null)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("FindProjectItemByName", ex);
                bDTEFailed = IsDTEFailure(ex);
            }

            return strFullName;
        }

        /// <summary>
        /// Looks up App_GlobalResources/DalteRiaInfo.resx as a project item. Returns null when the
        /// folder or the file is not in the project.
        /// </summary>
        private static Object GetResX(Object proj, out bool bDTEFailed)
        {
            Object pItem = null, pProjItems;
            bDTEFailed = false;

            Object[] pParams = { };
            Object[] pLocParam = { null };

            if (proj != null)
            {
                try
                {
                    pProjItems = proj.GetType().InvokeMember("ProjectItems",
                                    BindingFlags.GetProperty,
                                    null, proj, pParams);

                    if (pProjItems != null)
                    {
                        // App_GlobalResources is looked up by name among the project's top-level
                        // items only.
                        pLocParam[0] = "App_GlobalResources";

                        pItem = pProjItems.GetType().InvokeMember("Item",
                                    BindingFlags.InvokeMethod,
                                    null, pProjItems, pLocParam);

                        if (pItem != null)
                        {
                            pProjItems = pItem.GetType().InvokeMember("ProjectItems",
                                            BindingFlags.GetProperty,
                                            null, pItem, pParams);

                            // Reset so that a folder without a ProjectItems collection returns
                            // null rather than the folder item itself.
                            pItem = null;

                            if (pProjItems != null)
                            {
                                pLocParam[0] = "DalteRiaInfo.resx";

                                pItem = pProjItems.GetType().InvokeMember("Item",
                                            BindingFlags.InvokeMethod,
                                            null, pProjItems, pLocParam);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException("GetResX", ex);
                    bDTEFailed = IsDTEFailure(ex);
                }
            }

            return pItem;
        }

        /// <summary>
        /// Returns the path of DalteRiaInfo.resx, with SDProjectInfo serving as a one-entry cache
        /// keyed by project directory. A cache hit needs the same directory, ignoring case, and a
        /// file that still exists. Otherwise the App_GlobalResources item is checked first, then
        /// the whole item tree is searched by file name. A successful lookup is stored in the
        /// cache.
        /// </summary>
        private static string GetResXFileName(IServiceProvider sp, out bool bDTEFailed)
        {
            string strRetFilePath = null;
            Object pProj, pProjItems = null;
            string strProjDir;
            Exception pE = null;

            Object[] pParams = { };
            bDTEFailed = false;

            // Without a service provider, the project comes from DTE's active document or active
            // solution projects.
            if (sp == null)
                pProj = GetActiveProject(out bDTEFailed);
            else
                pProj = GetProjectFromServiceProvider(sp, out bDTEFailed);

            if (pProj != null)
            {
                strProjDir = GetProjectFullPath(pProj, out bDTEFailed);

                if (strProjDir != null)
                {
                    if (SDProjectInfo.m_strProjFullName != null &&
                        String.Compare(strProjDir, SDProjectInfo.m_strProjFullName, true) == 0)
                    {
                        // Example: a cached "C:\Web" matches a current "c:\web". If the resx file
                        // was deleted since, both cache fields are blanked to "" and this call
                        // returns null. The next call then misses the cache and searches the
                        // project again.
                        if (File.Exists(SDProjectInfo.m_strProjResources))
                        {
                            strRetFilePath = SDProjectInfo.m_strProjResources;
                        }
                        else
                        {
                            SDProjectInfo.m_strProjFullName = "";
                            SDProjectInfo.m_strProjResources = "";
                        }
                    }
                    else
                    {
                        if (GetResX(pProj, out bDTEFailed) != null)
                        {
                            // The path is built from the project directory rather than read from
                            // the project item.
                            strRetFilePath = Path.Combine(strProjDir, "App_GlobalResources\\DalteRiaInfo.resx");
                        }
                        else
                        {
                            // The whole-tree search runs only when GetResX did not report a DTE
                            // failure.
                            if (!bDTEFailed)
                            {
                                try
                                {
                                    pProjItems = pProj.GetType().InvokeMember("ProjectItems",
                                                    BindingFlags.GetProperty,
                                                    null, pProj, pParams);

                                    if (pProjItems != null)
                                        strRetFilePath = FindProjectItemByName(pProjItems, "DalteRiaInfo.resx", out bDTEFailed);
                                }
                                catch (Exception ex)
                                {
                                    pE = ex;

                                    LogException("GetResXFileName", pE);
                                    bDTEFailed = IsDTEFailure(pE);
                                }
                            }
                        }

                        // Only a non-empty result refreshes the cache, so a miss leaves any
                        // earlier entry in place.
                        if (!String.IsNullOrEmpty(strRetFilePath))
                        {
                            SDProjectInfo.m_strProjFullName = strProjDir;
                            SDProjectInfo.m_strProjResources = strRetFilePath;
                        }
                    }
                }
            }

            // bDTEFailed now holds the flag from the last DTE call made above. When that call
            // failed, the cached path is returned whenever its file exists on disk.
            if (bDTEFailed && !String.IsNullOrEmpty(SDProjectInfo.m_strProjResources)
                && File.Exists(SDProjectInfo.m_strProjResources))
            {
                strRetFilePath = SDProjectInfo.m_strProjResources;
            }

            return strRetFilePath;
        }

        /// <summary>
        /// Creates App_GlobalResources/DalteRiaInfo.resx on disk, adds it to the project, and returns
        /// its path. A pre-existing file is truncated by CreateText.
        /// </summary>
        private static string AddResXFile(IServiceProvider sp, out bool bDTEFailed)
        {
            Object pProj, pGlobResFolder = null, pItem, pProjItems;
            string strProjDir, strResourcePath = null;
            Exception pE = null;
            Object[] pParams = { };
            Object[] pLocParam = { null }, pAddParams = { null, null };
            bDTEFailed = false;

            if (sp == null)
                pProj = GetActiveProject(out bDTEFailed);
            else
                pProj = GetProjectFromServiceProvider(sp, out bDTEFailed);

            if (pProj != null)
            {
                strProjDir = GetProjectFullPath(pProj, out bDTEFailed);

                if (strProjDir != null)
                {
                    // From here strProjDir holds the on-disk path of the App_GlobalResources
                    // folder, and later the path of the file inside it.
                    strProjDir = System.IO.Path.Combine(strProjDir, "App_GlobalResources");

                    try
                    {
                        pProjItems = pProj.GetType().InvokeMember("ProjectItems",
                                        BindingFlags.GetProperty,
                                        null, pProj, pParams);

                        if (pProjItems != null)
                        {
                            // The folder is added to the project only when it is missing on disk;
                            // an existing folder is reused.
                            if (!System.IO.Directory.Exists(strProjDir))
                            {
                                pAddParams[0] = "App_GlobalResources";
                                pAddParams[1] = "";

                                pItem = pProj.GetType().InvokeMember("AddFolder",
                                            BindingFlags.InvokeMethod,
                                            null, pProjItems, pAddParams);
                            }

                            strProjDir = Path.Combine(strProjDir, "DalteRiaInfo.resx");
                            // The file is created on disk before AddFromFile, which attaches an
                            // existing file to the project.
                            System.IO.File.CreateText(strProjDir).Close();

                            pLocParam[0] = strProjDir;

                            pItem = pProj.GetType().InvokeMember("AddFromFile",
                                        BindingFlags.InvokeMethod,
                                        null, pProjItems, pLocParam);

                            // Set only after AddFromFile returns. Any exception along the way
                            // leaves the result null.
                            strResourcePath = strProjDir;
                        }
                    }
                    catch (Exception ex)
                    {
                        pE = ex;
                        LogException("AddResXFile", ex);
                        bDTEFailed = IsDTEFailure(pE);
                    }
                }
            }

            return strResourcePath;
        }

        /// <summary>
        /// Returns the project's Name property. A null project gives null without any failure flag.
        /// </summary>
        private static string GetProjectName(Object proj, out bool bDTEFailed)
        {
            string strName = null;
            bDTEFailed = false;

            if (proj != null)
            {
                Object[] pParams = { };

                try
                {
                    strName = proj.GetType().InvokeMember("Name",
                                BindingFlags.GetProperty,
                                null, proj, pParams) as string;
                }
                catch (Exception ex)
                {
                    LogException("GetProjectName", ex);
                    bDTEFailed = IsDTEFailure(ex);
                }
            }

            return strName;
        }

        /// <summary>
        /// Returns true when e, or any exception in its InnerException chain, is a COMException
        /// with error code 0x80010001. The chain matters because InvokeMember wraps exceptions
        /// thrown by the invoked member in TargetInvocationException.
        /// </summary>
        private static bool IsDTEFailure(Exception e)
        {
            bool bRes = false;
            System.Runtime.InteropServices.COMException ce = e as System.Runtime.InteropServices.COMException;

            // unchecked is required because the hex literal exceeds int.MaxValue.
            if (ce != null && ce.ErrorCode == unchecked((int)0x80010001))
            {
                bRes = true;
            }
            else if (e.InnerException != null)
                bRes = IsDTEFailure(e.InnerException);

            return bRes;
        }

        /// <summary>
        /// Tries three lookups in order and stops at the first that returns an object. The first is
        /// "VisualStudio.DTE" with the current process id. The second is "VisualStudio.DTE" with
        /// the parent process id, skipped when GetParentProcessId returns 0. The third is ".DTE"
        /// with the current process id. Each id is passed as a decimal string, for example 4120
        /// becomes "4120".
        /// </summary>
        public static Object GetDTE()
        {
            if (m_pDTE == null)
            {
                if (m_bDTEInit == false)
                {
                    int procId, handle;

                    // Set before the lookups run. A lookup that throws therefore also prevents any
                    // retry, because the exception leaves GetDTE with the flag already true.
                    m_bDTEInit = true;

                    procId = (int)System.Diagnostics.Process.GetCurrentProcess().Id;

                    m_pDTE = GetDTEFromROT("VisualStudio.DTE", procId.ToString());

                    if (m_pDTE == null)
                    {
                        handle = GetParentProcessId();

                        if (handle != 0)
                        {
                            m_pDTE = GetDTEFromROT("VisualStudio.DTE", handle.ToString());
                        }
                    }

                    if (m_pDTE == null)
                    {
                        handle = procId;
                        m_pDTE = GetDTEFromROT(".DTE", handle.ToString());
                    }
                }
            }

            return m_pDTE;
        }

        /// <summary>
        /// Tries the active document first, then the active solution projects. The fallback is
        /// skipped after a DTE failure. When no DTE object is found, the result is null and the
        /// flag stays false.
        /// </summary>
        public static Object GetActiveProject(out bool bDTEFailed)
        {
            Object pDTE, pProject;
            bDTEFailed = false;

            pDTE = GetDTE();

            if (pDTE != null)
            {
                pProject = GetProjectFromActiveDocument(pDTE, out bDTEFailed);

                if (pProject == null && !bDTEFailed)
                    pProject = GetProjectFromActiveSolutionProject(pDTE, out bDTEFailed);
            }
            else
                pProject = null;

            return pProject;
        }

        /// <summary>
        /// Without a service provider, this repeats the lookup order of GetActiveProject inline. On
        /// a DTE failure it returns the last successful name, which is null if none has been
        /// recorded yet. Otherwise a missing project or name becomes "Default", and the name is
        /// cached. Example: a call returns "WebApp"; a later call hits the DTE error and also
        /// returns "WebApp".
        /// </summary>
        public static string GetActiveProjectName(IServiceProvider sp)
        {
            string strProjName = null;
            Object pProject;
            bool bDTEFailed;

            if (sp == null)
            {

                bDTEFailed = false;
                Object pDTE;
                Object pProjectn;
                pDTE = GetDTE();

                if (pDTE != null)
                {
                    pProjectn = GetProjectFromActiveDocument(pDTE, out bDTEFailed);

                    if (pProjectn == null && !bDTEFailed)
                        pProjectn = GetProjectFromActiveSolutionProject(pDTE, out bDTEFailed);
                }
                else
                    pProjectn = null;

                pProject = pProjectn;
            }
            else
                pProject = GetProjectFromServiceProvider(sp, out bDTEFailed);

            if (pProject != null)
            {
                // Overwrites the flag from the project lookup with the flag from reading the name.
                strProjName = GetProjectName(pProject, out bDTEFailed);
            }

            if (bDTEFailed)
            {
                strProjName = m_strLastProjectName;
            }
            else
            {
                if (strProjName == null)
                    strProjName = "Default";

                m_strLastProjectName = strProjName;
            }

            return strProjName;
        }

        /// <summary>
        /// Reads Properties.Item(strPropertyName).Value as a string. A Value that is not a string
        /// makes the cast throw InvalidCastException. That exception is caught, so the method
        /// returns null with bDTEFailed false.
        /// </summary>
        public static string GetPropertyValue(Object projItem, string strPropertyName, out bool bDTEFailed)
        {
            Object pProjItems, pParam;
            string strProjDir;
            Object[] pParams = { };
            Object[] pLocParam = { null };
            bDTEFailed = false;

            strProjDir = null;

            try
            {
                pProjItems = projItem.GetType().InvokeMember("Properties",
                                BindingFlags.GetProperty,
                                null, projItem, pParams);

                if (pProjItems != null)
                {
                    pLocParam[0] = strPropertyName;

                    pParam = pProjItems.GetType().InvokeMember("Item",
                                BindingFlags.InvokeMethod,
                                null, pProjItems, pLocParam);

                    if (pParam != null)
                    {
                        strProjDir = (string)pParam.GetType().InvokeMember("Value",
                                        BindingFlags.GetProperty,
                                        null, pParam, pParams);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("GetPropertyValue", ex);
                bDTEFailed = IsDTEFailure(ex);
            }

            return strProjDir;
        }

        /// <summary>
        /// Sets the resource item's CustomTool property to "ResXFileCodeGenerator". It does nothing
        /// when the project, the resx item or the CustomTool property is not found.
        /// </summary>
        public static void SetResXGen(IServiceProvider sp, out bool bDTEFailed)
        {
            Object[] pPLocAll = { null };
            Object[] pParams = { };
            Object pProperties, pProp2, pProj, pItem;
            bDTEFailed = false;

            if (sp == null)
                pProj = GetActiveProject(out bDTEFailed);
            else
                pProj = GetProjectFromServiceProvider(sp, out bDTEFailed);

            if (pProj != null)
            {
                try
                {
                    pItem = GetResX(pProj, out bDTEFailed);

                    if (pItem != null)
                    {
                        pProperties = pItem.GetType().InvokeMember("Properties",
                                        BindingFlags.GetProperty,
                                        null, pItem, pParams);

                        if (pProperties != null)
                        {
                            pPLocAll[0] = "CustomTool";

                            pProp2 = pProperties.GetType().InvokeMember("Item",
                                        BindingFlags.InvokeMethod,
                                        null, pProperties, pPLocAll);

                            if (pProp2 != null)
                            {
                                pPLocAll[0] = "ResXFileCodeGenerator";

                                // With SetProperty, the single argument in pPLocAll becomes the
                                // property's new value.
                                pProp2.GetType().InvokeMember("Value",
                                        BindingFlags.SetProperty,
                                        null, pProp2, pPLocAll);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException("SetResXGen", ex);
                    bDTEFailed = IsDTEFailure(ex);
                }
            }
        }

        /// <summary>
        /// Returns null when no resource file is found; unlike GetResXWriter, it never creates one.
        /// </summary>
        public static ResourceSet GetResXSet(IServiceProvider sp, out bool bDTEFailed)
        {
            ResourceSet rSet = null;
            string strFileName;

            strFileName = GetResXFileName(sp, out bDTEFailed);

            if (strFileName != null)
            {
                rSet = new System.Resources.ResXResourceSet(strFileName);
            }

            return rSet;
        }

        /// <summary>
        /// When the lookup finds no file, AddResXFile creates one and adds it to the project.
        /// bDTEFailed reflects the last helper called. The caller owns the returned writer and must
        /// close it for the file to be written.
        /// </summary>
        public static IResourceWriter GetResXWriter(IServiceProvider sp, out bool bDTEFailed)
        {
            string strFileName;
            ResXResourceWriter rw = null;

            strFileName = GetResXFileName(sp, out bDTEFailed);

            if (strFileName == null)
                strFileName = AddResXFile(sp, out bDTEFailed);

            if (strFileName != null)
            {
                rw = new System.Resources.ResXResourceWriter(strFileName);
            }
            return rw;
        }
    }
}
