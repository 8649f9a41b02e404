using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace setup
{
    /// <summary>
    /// this class installs / uninstalls controls into the toolbox of VS2008
    /// </summary>
    public class Toolbox2008Utility
    {
        /// <summary>
        /// A toolbox component. An assembly along with a tab name in the toolbox
        /// </summary>
        public class ToolboxComponent
        {
            public string m_strAssemblyFullPath;
            public string m_strTabName;
            public ToolboxComponent(string strAssemblyFullPath, string strTabName)
            {
                m_strAssemblyFullPath = strAssemblyFullPath;
                m_strTabName = strTabName;
            }
        }

        /// <summary>
        /// Kind GUID of the toolbox window, passed to Windows.Item to fetch that window.
        /// </summary>
        const string vsWindowKindToolbox = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";
        const int vsToolBoxItemFormatDotNETComponent = 8;
        const int SERVERCALL_ISHANDLED = 0;
        const int SERVERCALL_RETRYLATER = 2;
        const int PENDINGMSG_WAITDEFPROCESS = 2;
        /// <summary>
        /// Registers the COM IOleMessageFilter.
        /// OLE will then call back to the IOleMessageFilter for each message 
        /// </summary>
        /// <param name="newFilter">IOleMessageFilter to register. </param>
        /// <param name="oldFilter">Returns the existing message filter so 
        /// that it can be restored later, if required.</param>
        /// <returns>S_OK</returns>
        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
        /// <summary>
        /// Registered around each install or uninstall pass and revoked afterwards, so COM calls
        /// into Visual Studio go through it.
        /// </summary>
        MessageFilter m_msgFilter;
        /// <summary>
        /// Initializes an instance of Toolbox2008Utility
        /// </summary>
        /// <param name="log">Logging facility to use</param>
        public Toolbox2008Utility(ILog log)
        {
            Log = log;
            m_msgFilter = new MessageFilter();
        }
        /// <summary>
        /// Invokes a method
        /// </summary>
        /// <param name="obj">Object to work on</param>
        /// <param name="strMethodName">Name of the virtual method to call</param>
        /// <param name="arrParam">Parameters to pass to the virtual method</param>
        /// <returns>Return value of the virtual method. <b>null</b> if the COM object doesn't respond for 20 seconds</returns>
        private object InvokeMethod(object obj, string strMethodName, params object[] arrParam)
        {
            object result = null;
            int nAttempt = 20;
            do
            {
                try
                {
                    result = obj.GetType().InvokeMember(strMethodName, BindingFlags.InvokeMethod, null, obj, arrParam);
                    nAttempt = 0;
                }
                catch (COMException ex)
                {
                    // These codes are the only ones that count as "busy, try again".
                    if (ex.ErrorCode == unchecked((int)0x80010001) || ex.ErrorCode == unchecked((int)0x8001010A))
                    {
                        nAttempt--;
                        if (nAttempt != 0)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        throw;		// leave on any exception
                    }
                }
            } while (nAttempt != 0);
            return result;
        }
        /// <summary>
        /// Closes the Visual Studio instance started here; a failed Quit is ignored.
        /// </summary>
        private void Quit(object dte)
        {
            try
            {
                InvokeMethod(dte, "Quit");
            }
            catch (COMException)
            {
            }
        }
        /// <summary>
        /// Returns the value of a property
        /// </summary>
        /// <param name="obj">Object to work on</param>
        /// <param name="strMethodName">Property name</param>
        /// <returns>Property value. <b>null</b> if the COM object doesn't respond for 10 seconds</returns>
        private object InvokeGet(object obj, string strMethodName)
        {
            object result = null;
            int nAttempt = 20;
            do
            {
                try
                {
                    result = obj.GetType().InvokeMember(strMethodName, BindingFlags.GetProperty, null, obj, new object[0]);
                    nAttempt = 0;
                }
                catch (COMException ex)
                {
                    if (ex.ErrorCode == unchecked((int)0x80010001) || ex.ErrorCode == unchecked((int)0x8001010A))
                    {
                        nAttempt--;
                        if (nAttempt != 0)
                        {
                            Thread.Sleep(500);
                        }
                    }
                    else
                    {
                        throw;		// leave on any exception
                    }
                }
            } while (nAttempt != 0);
            return result;
        }
        /// <summary>
        /// Returns the design time environment of VS2008.
        /// If an instance of Visual Studio is already running, <b>null</b> is returned; otherwise a new instance of VS2008 is created
        /// </summary>
        /// <param name="bAlreadyCreated">Returns true if a VS2008 instance was already running</param>
        /// <returns>A design time environment</returns>
        private object GetDesignTimeEnvironment(out bool bAlreadyCreated)
        {
            bAlreadyCreated = false;
            object DTE;
            try
            {
                DTE = Marshal.GetActiveObject("VisualStudio.DTE.9.0");
            }
            catch
            {
                DTE = null;
            }
            if (DTE != null)
            {
                bAlreadyCreated = true;
                // The reference is dropped so that a running session is never handed back.
                DTE = null;
            }
            else
            {
                try
                {
                    Type typDTE = Type.GetTypeFromProgID("VisualStudio.DTE.9.0");
                    if (typDTE != null)
                    {
                        // Any failure to create the instance leaves null, which callers treat as
                        // "unable to start".
                        DTE = Activator.CreateInstance(typDTE, true);
                    }
                }
                catch
                {
                    DTE = null;
                }
            }
            return DTE;
        }
        /// <summary>
        /// Returns a toolbox tab given its name
        /// </summary>
        /// <param name="tabs">root tab object</param>
        /// <param name="strTabName">Tab name</param>
        /// <returns>The tab object. <b>null</b> if the tab is not found</returns>
        private object GetToolBoxTab(object tabs, string strTabName)
        {
            object tab = null;
            strTabName = strTabName.ToLower();
            IEnumerator iter = InvokeMethod(tabs, "GetEnumerator") as IEnumerator;
            while ((tab == null) && iter.MoveNext())
            {
                object curTab = iter.Current;
                string strCurTabName = InvokeGet(curTab, "Name") as string;
                if (string.Compare(strCurTabName, strTabName, true) == 0)
                {
                    tab = curTab;
                    break;	// found
                }
            }
            return tab;
        }
        /// <summary>
        /// Registers controls into the VS2008 toolbox
        /// </summary>
        /// <param name="dte">VS2008 design time environment</param>
        /// <param name="strTabName">Toolbox tab name</param>
        /// <param name="arrAssemblyPath">Full pathes to the assemblies containing the controls to register</param>
        /// <returns><b>true</b> if the controls were successfully registered</returns>
        private bool RegisterControls(object dte, string strTabName, string[] arrAssemblyPath)
        {
            bool bRet;
            try
            {
                // get the root tabs object. The magic value was obtained using reflector
                object windows;
                windows = InvokeGet(dte, "Windows");
                object item;
                item = InvokeMethod(windows, "Item", new object[] { vsWindowKindToolbox });
                object objtoolbox;
                objtoolbox = InvokeGet(item, "Object");
                object tabs;
                tabs = InvokeGet(objtoolbox, "ToolBoxTabs");
                // look for a tab matching the name, delete it
                object tab;
                tab = GetToolBoxTab(tabs, strTabName);
                if (tab != null)
                {
                    InvokeMethod(tab, "Delete");
                }
                // add a new tab
                tab = InvokeMethod(tabs, "Add", new object[] { strTabName });
                // add each assembly
                foreach (string strAssemblyFullPath in arrAssemblyPath)
                {
                    InvokeMethod(tab, "Activate");
                    object items;
                    items = InvokeGet(tab, "ToolBoxItems");
                    // select the first item
                    object selItem;
                    // The collection index is 1-based. The first item is selected so that Add
                    // inserts relative to a selection that exists.
                    selItem = InvokeMethod(items, "Item", new object[] { 1 });
                    InvokeMethod(selItem, "Select");
                    // then add a new item after
                    InvokeMethod(items, "Add", new object[] { "MyControl", strAssemblyFullPath, vsToolBoxItemFormatDotNETComponent });
                }
                bRet = true; // Success
            }
            catch (Exception ex)
            {
                Log.LogError("Error adding a toolbox item - " + ex.ToString());
                bRet = false; // Failure
            }
            return bRet;
        }
        /// <summary>
        /// Deletes a toolbox tab
        /// </summary>
        /// <param name="dte">VS2008 design time environment</param>
        /// <param name="strTabName">Tab name</param>
        /// <returns><b>true</b> if the tab was successfully deleted</returns>
        private bool DeleteTab(object dte, string strTabName)
        {
            bool bRet;
            try
            {
                // get the root tabs object. The magic value was obtained using reflector
                object windows;
                windows = InvokeGet(dte, "Windows");
                object item;
                item = InvokeMethod(windows, "Item", new object[] { vsWindowKindToolbox });
                object objtoolbox;
                objtoolbox = InvokeGet(item, "Object");
                object tabs;
                tabs = InvokeGet(objtoolbox, "ToolBoxTabs");
                // look for a tab matching the name, delete it
                object tab;
                tab = GetToolBoxTab(tabs, strTabName);
                if (tab != null)
                {
                    InvokeMethod(tab, "Delete");
                }
                bRet = true;	// success
            }
            catch (Exception ex)
            {
                Log.LogWarning("Error removing toolbox item - " + ex.Message);
                bRet = false;  // failure
            }
            return bRet;
        }
        /// <summary>
        /// Adds an assembly to a list (if it exists)
        /// </summary>
        /// <param name="array">List to add to</param>
        /// <param name="strAssemblyName">Assembly file name </param>
        /// <param name="strAssemblyFolder">Containing folder</param>
        private void AddAssembly(ArrayList array, string strAssemblyName, string strAssemblyFolder)
        {
            string strFullPath = System.IO.Path.Combine(strAssemblyFolder, strAssemblyName);
            if (File.Exists(strFullPath))
            {
                array.Add(strFullPath); // The file exists, we add it to the list
            }
            else
            {
                Log.LogWarning("The assembly " + strAssemblyName + " is not found");
            }
        }
        /// <summary>
        /// Creates a temporary web project. We must do that to prevent Visual Studio
        /// to ask us where the references should be copied
        /// </summary>
        /// <param name="dte">VS2008 design time environment</param>
        private void CreateTempWebProject(object dte)
        {
            // We create a temporary project folder
            string strPrjFileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetTempFileName());
            string strPrjPath = string.Format("{0}{1}", System.IO.Path.GetTempPath(), strPrjFileName);
            // Now let's use the web application template to add a project to the solution
            object solution;
            solution = InvokeGet(dte, "Solution");
            string strTemplateName = "WebApplication.zip";
            string strTemplateFile;
            try
            {
                // Try to add a ASP.NET application in C#
                strTemplateFile = InvokeMethod(solution, "GetProjectTemplate", new object[] { strTemplateName, @"Web\CSharp" }) as string;
            }
            catch (Exception ex)
            {
                // Try to add a ASP.NET in VB.NET
                strTemplateFile = InvokeMethod(solution, "GetProjectTemplate", new object[] { strTemplateName, @"Web\VisualBasic" }) as string;
            }
            object project;
            project = InvokeMethod(solution, "AddFromTemplate", new object[] { strTemplateFile, strPrjPath, strPrjFileName, false });
        }
        /// <summary>
        /// Creates a temporary Windows Form project. We must do that to prevent Visual Studio
        /// to ask us where the references should be copied
        /// </summary>
        /// <param name="dte">VS2008 design time environment</param>
        private void CreateTempWinProject(object dte)
        {
            // We create a temporary project folder
            string strPrjFileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetTempFileName());
            string strPrjPath = string.Format("{0}{1}", System.IO.Path.GetTempPath(), strPrjFileName);
            // Now let's use the Windows application template to add a project to the solution
            object solution;
            solution = InvokeGet(dte, "Solution");
            string strPrjTemplateFile;
            try
            {
                // Try to setup a Windows application in C#
                strPrjTemplateFile = InvokeMethod(solution, "GetProjectTemplate", new object[] { "WindowsApplication.zip", "CSharp" }) as string;
            }
            catch (Exception ex)
            {
                // Try to setup a Windows application in VB.NET
                strPrjTemplateFile = InvokeMethod(solution, "GetProjectTemplate", new object[] { "WindowsApplication.zip", "VisualBasic" }) as string;
            }
            object project;
            project = InvokeMethod(solution, "AddFromTemplate", new object[] { strPrjTemplateFile, strPrjPath, strPrjFileName, false });
        }
        /// <summary>
        /// Installs components in the toolbox
        /// </summary>
        /// <param name="listComponents">List of toolbox components to install</param>
        /// <returns><b>true</b> if the components were successfully installed</returns>
        public bool InstallComponents(List<ToolboxComponent> listComponents)
        {
            bool bRet = false;
            object DTE = null;
            if (listComponents.Count == 0)
            {
                bRet = true;
            }
            else
            {
                // The filter must be in place before Visual Studio is created, so the first COM
                // calls are already filtered. The finally block always revokes it.
                m_msgFilter.Register();

                try
                {
                    bool bAlreadyCreated;
                    DTE = GetDesignTimeEnvironment(out bAlreadyCreated);
                    if (bAlreadyCreated)
                    {
                        Log.LogError("An instance of Visual Studio 2008 is running. Toolbox components will not be registred. Please close Visual Studio and register again");
                    }
                    else
                    {
                        if (DTE == null)
                        {
                            Log.LogError("Unable to start an instance of Visual Studio 2008. Toolbox components will not be registred");
                        }
                        else
                        {
                            // Create a Dictionary indexed by tab name, with a list of assemblies as
                            // value. there can be several controls per tab
                            Dictionary<string, List<string>> dictAssemblies =
                                new Dictionary<string, List<string>>(listComponents.Count,
                                StringComparer.OrdinalIgnoreCase);
                            foreach (ToolboxComponent component in listComponents)
                            {
                                List<string> listAssemblies;
                                if (!dictAssemblies.TryGetValue(component.m_strTabName, out listAssemblies))
                                {
                                    listAssemblies = new List<string>(listComponents.Count);
                                    dictAssemblies.Add(component.m_strTabName, listAssemblies);
                                }
                                listAssemblies.Add(component.m_strAssemblyFullPath);
                            }
                            // Create temporary projects to prevent stupid messages about
                            // default locations for assemblies :-(
                            // Windows project
                            CreateTempWinProject(DTE);
                            // Web project
                            CreateTempWebProject(DTE);

                            // Add the needed tabs
                            foreach (string strTabName in dictAssemblies.Keys)
                            {
                                // Blank tab names are skipped.
                                if (strTabName.Trim() != "")
                                {
                                    List<string> listAssemblies2 = dictAssemblies[strTabName];
                                    RegisterControls(DTE, strTabName, listAssemblies2.ToArray());
                                }
                            }
                            // Now close the solution
                            object solution;
                            solution = InvokeGet(DTE, "Solution");
                            // false closes the solution without saving the temporary projects.
                            InvokeMethod(solution, "Close", false);
                            bRet = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError("Error installing toolbox item - " + ex.Message);
                }
                finally
                {
                    // Close DTE
                    if (DTE != null)
                    {
                        // Quit runs even after an error, so the instance this method started does
                        // not stay alive.
                        Quit(DTE);
                    }
                    m_msgFilter.Revoke();
                }
            }
            return bRet;
        }
        /// <summary>
        /// Uninstalls components from the toolbox
        /// </summary>
        /// <param name="listComponents">List of toolbox components to uninstall</param>
        /// <returns><b>true</b> if the components were successfully uninstalled</returns>
        public bool UninstallComponents(List<ToolboxComponent> listComponents)
        {
            bool bRet = false;
            object DTE = null;
            if (listComponents.Count == 0)
            {
                bRet = true;
            }
            else
            {
                // Create a list of tabsnames to remove
                List<string> listTabNames = new List<string>(listComponents.Count);
                foreach (ToolboxComponent component in listComponents)
                {
                    if (!listTabNames.Contains(component.m_strTabName))
                    {
                        listTabNames.Add(component.m_strTabName);
                    }
                }

                try
                {
                    m_msgFilter.Register();
                    try
                    {
                        bool bAlreadyCreated;
                        DTE = GetDesignTimeEnvironment(out bAlreadyCreated);
                        if (bAlreadyCreated)
                        {
                            Log.LogError("An instance of Visual Studio 2008 is running. Toolbox components will not be unregistred. Please close Visual Studio and unregister again .");
                        }
                        else
                        {
                            if (DTE != null)
                            {
                                // Remove the needed tabs
                                foreach (string strTabName in listTabNames)
                                {
                                    DeleteTab(DTE, strTabName);
                                }
                                bRet = true;
                            }
                        }
                    }
                    finally
                    {
                        // Here the filter is revoked before Quit runs in the outer finally, the
                        // reverse of the install order.
                        m_msgFilter.Revoke();
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError("Error uninstalling toolbox item - " + ex.Message);
                }
                finally
                {
                    // Close DTE
                    if (DTE != null)
                    {
                        Quit(DTE);
                    }
                }
            }
            return bRet;
        }

        private ILog m_log;
        public ILog Log
        {
            get
            {
                return m_log;
            }
            private set
            {
                m_log = value;
            }
        }
    };
}
