/*
 * Registers and unregisters the product's help content with each installed development
 * environment, checks and stores a licence key through a native setup library, and writes or
 * deletes the registry value holding the install directory. All three classes take the same
 * logger, base path and major version through the SetupBase constructor and read them back as Log,
 * m_strBasePath and m_iDalteRiaMajorVersion. SetupHelp picks a help tool per version and runs it
 * through the inherited Execute, treating exit code 0 as success. SetupKey and SetupRegister call
 * native functions directly and turn their numeric results into log messages and a bool.
 */
using System;
using System.IO;

namespace setup
{
    /// <summary>
    /// Each public call checks every entry in the inherited m_vsInfo table and runs the matching
    /// install or uninstall helper. It returns false if any helper failed, but still goes on to the
    /// remaining versions.
    /// </summary>
    public class SetupHelp : SetupBase
    {
        public SetupHelp(ILog log, string strBasePath, int iDalteRiaMajorVersion)
            : base(log, strBasePath, iDalteRiaMajorVersion)
        { }

        #region [ metody sluzici k nastaveni NET helpu ]

        /// <summary>
        /// Help sources sit in a fixed subfolder of the base path, so base path C:\App gives
        /// C:\App\bin\sdwin32\HelpFiles.
        /// </summary>
        private string DalteRiaHelpDir
        {
            get
            {
                string strPath = System.IO.Path.Combine(m_strBasePath, "bin\\sdwin32\\HelpFiles");
                return strPath;
            }
        }

        /// <summary>
        /// The registration tool is taken from the product's own help folder, not from any system
        /// location.
        /// </summary>
        private string Help2Command
        {
            get
            {
                string strH2Reg = System.IO.Path.Combine(DalteRiaHelpDir, "h2reg.exe");
                return strH2Reg;
            }
        }

        /// <summary>
        /// Runs the tool in its uninstall mode with the same command file that InstallHelp2
        /// registers, so the two stay symmetric.
        /// </summary>
        private bool UninstallHelp2()
        {
            int iRes;
            string strH2Reg = Help2Command;
            iRes = Execute(strH2Reg, "-u cmdfile=repppnet.ini");
            if (iRes == 0)
                Log.LogInfo("VS2008: Help uninstalled");
            else
                Log.LogError("VS2008: Error uninstalling help. Status = " + iRes.ToString());
            return (iRes == 0);
        }

        /// <summary>
        /// Any nonzero exit code counts as failure and is logged with its value.
        /// </summary>
        private bool InstallHelp2()
        {
            int iRes;
            string strH2Reg = Help2Command;
            iRes = Execute(strH2Reg, "-r cmdfile=repppnet.ini");
            if (iRes == 0)
                Log.LogInfo("VS2008: Help installed");
            else
                Log.LogError("VS2008: Error installing help. Status = " + iRes.ToString());
            return (iRes == 0);
        }

        /// <summary>
        /// Reads the AppRoot value of the help system's version key under HKEY_LOCAL_MACHINE. It
        /// returns null if the key is absent or any exception is thrown, so callers only need the
        /// null-or-empty check.
        /// </summary>
        private string GetHelpDir(int iVersion, int iSubVersion)
        {
            string strDir;
            try
            {
                string strKeyName;
                // A 4-byte pointer means a 32-bit process, which reads the key directly. A 64-bit
                // process must look under Wow6432Node to see the same 32-bit registration.
                if (System.IntPtr.Size == 4)
                    strKeyName = @"SOFTWARE\Microsoft\Help\v{0}.{1}";
                else
                    strKeyName = @"SOFTWARE\Wow6432Node\Microsoft\Help\v{0}.{1}";
                // Version 2 and subversion 1 give SOFTWARE\Microsoft\Help\v2.1.
                strKeyName = string.Format(strKeyName, iVersion.ToString(), iSubVersion.ToString());

                Microsoft.Win32.RegistryKey appRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKeyName);
                if (appRegKey != null)
                    strDir = (string)appRegKey.GetValue("AppRoot", null, Microsoft.Win32.RegistryValueOptions.None);
                else
                    strDir = null;
            }
            catch
            {
                strDir = null;
            }

            return strDir;
        }

        /// <summary>
        /// A missing help system is only a warning and still returns true, so a machine without it
        /// does not fail registration.
        /// </summary>
        private bool InstallMSHelpV1()
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(1/*verze*/, 0/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V1 not installed.");
            else
            {
                string strDalteRiaHelpDir = DalteRiaHelpDir;

                string sPath = System.IO.Path.Combine(strHelpDir, "HelpLibManager.exe");
                string sParam = @"/product VS /version 100 /locale en-US /vendor Elvirio /productName ""REP++ {0} for NET"" /sourceMedia ""{1}\HelpContentSetup.msha"" /install /silent";
                // {0} is the major version and {1} the help folder. With version 9 and base C:\App
                // the media path becomes C:\App\bin\sdwin32\HelpFiles\HelpContentSetup.msha.
                sParam = string.Format(sParam, m_iDalteRiaMajorVersion.ToString(), strDalteRiaHelpDir);
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2010: Help installed");
                else
                {
                    Log.LogError("VS2010: Error installing help. Status = " + iRes.ToString());
                    bRes = false;
                }
            }
            return bRes;
        }

        /// <summary>
        /// bQuiet suppresses only the not-installed warning for exit code 200. Real errors are
        /// always logged and return false.
        /// </summary>
        private bool UninstallMSHelpV1 (bool bQuiet)
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(1/*verze*/, 0/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V1 not installed.");
            else
            {
                string sPath = System.IO.Path.Combine(strHelpDir, "HelpLibManager.exe");
                string sParam = @"/product VS /version 100 /locale en-US /vendor Elvirio /productName ""REP++ {0} for NET"" /mediaBookList ""REP++ {0} for NET"" /uninstall /silent";
                // {0} appears twice, in both the product name and the book list, so both get the
                // same version number.
                sParam = string.Format(sParam, m_iDalteRiaMajorVersion.ToString());
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2010: Help uninstalled");
                else
                {
                    // Exit code 200 is treated as "nothing to remove" and still counts as success.
                    if (iRes == 200)
                    {
                        if (!bQuiet)
                            Log.LogWarning("VS2010: Help is not installed");
                    }
                    else
                    {
                        Log.LogError("VS2010: Error uninstalling help. Status = " + iRes.ToString());
                        bRes = false;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Uses the newer content manager tool from the help root with a fixed catalog name and SKU
        /// id. The only substituted value is the source .msha path in the product's help folder.
        /// </summary>
        private bool InstallMSHelpV2()
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(2/*verze*/, 0/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V2 component not installed.");
            else
            {
                string strDalteRiaHelpDir = DalteRiaHelpDir;

                string sPath = System.IO.Path.Combine(strHelpDir, "HlpCtntMgr.exe");
                string sParam = @"/operation install /catalogName VisualStudio11 /sourceUri ""{0}\HelpContentSetup.msha"" /locale en-US /skuid BC68155E-6C5E-460F-9D80-D12B887FF121 /silent";
                sParam = string.Format(sParam, strDalteRiaHelpDir);
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2012: Help installed");
                else
                {
                    Log.LogError("VS2012: Error installing help. Status = " + iRes.ToString());
                    bRes = false;
                }
            }
            return bRes;
        }

        /// <summary>
        /// The argument string has no placeholders, so it is passed without formatting.
        /// </summary>
        private bool UninstallMSHelpV2(bool bQuiet)
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(2/*verze*/, 0/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V2 component not installed.");
            else
            {
                string sPath = System.IO.Path.Combine(strHelpDir, "HlpCtntMgr.exe");
                // The catalog name and SKU id must match those in InstallMSHelpV2, or the
                // uninstall will not target the installed content.
                string sParam = @"/operation uninstall /catalogName VisualStudio11 /locale en-US /skuid BC68155E-6C5E-460F-9D80-D12B887FF121 /silent";
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2012: Help uninstalled");
                else
                {
                    if (iRes == 200)
                    {
                        if (!bQuiet)
                            Log.LogWarning("VS2012: Help is not installed");
                    }
                    else
                    {
                        Log.LogError("VS2012: Error uninstalling help. Status = " + iRes.ToString());
                        bRes = false;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Same as InstallMSHelpV2 but reads the v2.1 registry key and uses the VisualStudio12
        /// catalog.
        /// </summary>
        private bool InstallMSHelpV21()
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(2/*verze*/, 1/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V2.1 component not installed.");
            else
            {
                string strDalteRiaHelpDir = DalteRiaHelpDir;

                string sPath = System.IO.Path.Combine(strHelpDir, "HlpCtntMgr.exe");
                string sParam = @"/operation install /catalogName VisualStudio12 /sourceUri ""{0}\HelpContentSetup.msha"" /locale en-US /skuid BC68155E-6C5E-460F-9D80-D12B887FF121 /silent";
                sParam = string.Format(sParam, strDalteRiaHelpDir);
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2013: Help installed");
                else
                {
                    Log.LogError("VS2013: Error installing help. Status = " + iRes.ToString());
                    bRes = false;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Mirrors UninstallMSHelpV2 for the v2.1 help system, with exit code 200 handled the same
        /// way.
        /// </summary>
        private bool UninstallMSHelpV21(bool bQuiet)
        {
            bool bRes = true;
            string strHelpDir = GetHelpDir(2/*verze*/, 1/*subversion*/);
            if (String.IsNullOrEmpty(strHelpDir))
                Log.LogWarning("Help V2.1 component not installed.");
            else
            {
                string sPath = System.IO.Path.Combine(strHelpDir, "HlpCtntMgr.exe");
                string sParam = @"/operation uninstall /catalogName VisualStudio12 /locale en-US /skuid BC68155E-6C5E-460F-9D80-D12B887FF121 /silent";
                int iRes = Execute(sPath, sParam);
                if (iRes == 0)
                    Log.LogInfo("VS2013: Help uninstalled");
                else
                {
                    if (iRes == 200)
                    {
                        if (!bQuiet)
                            Log.LogWarning("VS2013: Help is not installed");
                    }
                    else
                    {
                        Log.LogError("VS2013: Error uninstalling help. Status = " + iRes.ToString());
                        bRes = false;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Installs help only for versions that are both requested in eVSVersionList and reported
        /// by BuildInstallVSList.
        /// </summary>
        public bool RegisterHelp(VSVersionList eVSVersionList)
        {
            bool bRes = true;

            // With requested VS2010|VS2012 and only VS2012 present, just the VS2012 entry passes
            // the mask test below.
            VSVersionList eInstalledVSList = BuildInstallVSList() & eVSVersionList;
            foreach (VSInfo vsInfo in m_vsInfo)
            {
                // An entry is processed only when all bits of its mask are in the combined list.
                if ((eInstalledVSList & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                    switch (vsInfo.m_eVersion)
                    {
                        case VSVersion.VS2008:
                            if (!InstallHelp2())
                                bRes = false;
                            break;
                        case VSVersion.VS2010:
                            // A quiet uninstall runs first so stale content is removed before
                            // reinstalling. Its result is ignored, so a failure here does not
                            // affect bRes.
                            UninstallMSHelpV1(true/*bQuiet*/);
                            if (!InstallMSHelpV1())
                                bRes = false;
                            break;
                        case VSVersion.VS2012:
                            UninstallMSHelpV2(true/*bQuiet*/);
                            if (!InstallMSHelpV2())
                                bRes = false;
                            break;
                        case VSVersion.VS2013:
                            UninstallMSHelpV21(true/*bQuiet*/);
                            if (!InstallMSHelpV21())
                                bRes = false;
                            break;
                        default:
                            // A table entry that passes the mask test but has no case here aborts
                            // the whole loop with an exception, not a false result.
                            throw new NotImplementedException();
                    }
            }

            return bRes;
        }

        /// <summary>
        /// Unlike RegisterHelp, it uninstalls non-quietly, so a "not installed" result is logged as
        /// a warning. It never installs anything.
        /// </summary>
        public bool UnregisterHelp(VSVersionList eVSVersionList)
        {
            bool bRes = true;

            VSVersionList eInstalledVSList = BuildInstallVSList() & eVSVersionList;
            foreach (VSInfo vsInfo in m_vsInfo)
            {
                if ((eInstalledVSList & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                    switch (vsInfo.m_eVersion)
                    {
                        case VSVersion.VS2008:
                            // The VS2008 path has no quiet mode, so any nonzero exit code is an
                            // error.
                            if (!UninstallHelp2())
                                bRes = false;
                            break;
                        case VSVersion.VS2010:
                            if (!UninstallMSHelpV1 (false/*quiet*/))
                                bRes = false;
                            break;
                        case VSVersion.VS2012:
                            if (!UninstallMSHelpV2(false/*quiet*/))
                                bRes = false;
                            break;
                        case VSVersion.VS2013:
                            if (!UninstallMSHelpV21(false/*quiet*/))
                                bRes = false;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
            }

            return bRes;
        }

        #endregion
    }

    /// <summary>
    /// Wraps the native setup library that stores and reads the licence key, and reports results to
    /// the log or console.
    /// </summary>
    public class SetupKey : SetupBase
    {
        #region [ DLL ]
        /// <summary>
        /// The entry points are given by their exact exported names. Strings are marshalled as
        /// ANSI.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("sdsetupdll.dll", EntryPoint = "SetupSetKeyF@4", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern Int32 SetupSetKeyF(string strKey);

        /// <summary>
        /// The DLL fills lpData and receives the buffer size by reference, along with client id,
        /// day count and a bit set of supported platforms.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("sdsetupdll.dll", EntryPoint = "SetupGetKeyF@20", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern Int32 SetupGetKeyF([System.Runtime.InteropServices.Out()] char[] lpData, ref Int32 iBufSize, out Int16 nClientId, out Int16 nDaysCount, out Int32 iSupportedVersion);
        #endregion
        #region [ verejne metody ]
        public SetupKey(ILog log, string strBasePath, int iDalteRiaMajorVersion)
            : base(log, strBasePath, iDalteRiaMajorVersion)
        { }

        /// <summary>
        /// Prints the key, client id and platform support to the console on success, and logs an
        /// error for codes 1, 2 or any other value. The day count is fetched but not shown.
        /// </summary>
        public bool ShowKey()
        {
            bool bRes;
            int iRes;
            char[] szKey = new char[128];
            // One slot below the array length is offered, which leaves room for a terminating
            // zero.
            int iKeyLen = szKey.Length - 1;
            Int16 iClientId;
            Int16 iDays;
            Int32 iSupportedVersion;

            // zavolam na zavolani DLL funkci ktera zjisti zda je sifra zadana
            iRes = SetupGetKeyF(szKey, ref iKeyLen, out iClientId, out iDays, out iSupportedVersion);
            if (iRes == 0/*SETUP_KEY_OK*/)
            {
                bRes = true;
                string strKey = "";
                // Copies characters until the reported length or the first NUL, whichever comes
                // first, so unused buffer space is not included.
                for (int i = 0; i < iKeyLen && szKey[i] != 0; i++)
                    strKey += szKey[i].ToString();
                strKey = strKey.ToUpper();
                Console.WriteLine("Key:            " + strKey);
                Console.WriteLine("Client id:      " + iClientId.ToString());
                // Bit 1 marks 32-bit and bit 2 marks 64-bit support. A value of 3 prints
                // "Supported" on both lines, and 2 prints only the 64-bit one.
                Console.WriteLine("32 bit version: " + ((iSupportedVersion & 1/*SETUPKEY_X86_SUPPORTED*/) != 0 ? "Supported" : "Not Supported"));
                Console.WriteLine("64 bit version: " + ((iSupportedVersion & 2/*SETUPKEY_X64_SUPPORTED*/) != 0 ? "Supported" : "Not Supported"));
            }
            else if (iRes == 1/*SETUP_KEY_NOT_FOUND*/)
            {
                Log.LogError("No key registred");
                bRes = false;
            }
            else if (iRes == 2/*SETUP_KEY_CORRUPTED*/)
            {
                Log.LogError("Key corrupted");
                bRes = false;
            }
            else
            {
                Log.LogError("Unknown error code - " + iRes.ToString());
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Codes 0 to 3 get fixed messages and anything else is reported with its number. Only 0
        /// returns true, and every outcome is logged at info level.
        /// </summary>
        public bool SetKey(string strKey)
        {
            bool bRes;
            int iRes = SetupSetKeyF(strKey);

            switch (iRes)
            {
                case 0:
                    bRes = true;
                    Log.LogInfo("Key registred");
                    break;
                case 1:
                    bRes = false;
                    Log.LogInfo("Bad key format");
                    break;
                case 2:
                    bRes = false;
                    Log.LogInfo("Invalid key");
                    break;
                case 3:
                    bRes = false;
                    Log.LogInfo("Cannot register the key in the registry");
                    break;
                default:
                    bRes = false;
                    Log.LogInfo("Unknown error - " + iRes.ToString());
                    break;
            }

            return bRes;
        }
        #endregion
    }

    /// <summary>
    /// Writes and deletes the install-directory registry value through Advapi32 directly, so the
    /// 64-bit registry view can be requested explicitly.
    /// </summary>
    public class SetupRegister : SetupBase
    {
        #region [ DLL ]
        [System.Runtime.InteropServices.DllImport("Advapi32.dll")]
        private static extern int RegOpenKeyEx(
            UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out UIntPtr phkResult);

        [System.Runtime.InteropServices.DllImport("Advapi32.dll")]
        private static extern int RegCreateKeyEx(
            UIntPtr hKey, string lpSubKey, UInt32 uReserved, String strClass, UInt32 ulOptions, int samDesired, IntPtr sec, out UIntPtr phkResult, out UInt32 uDisp);

        /// <summary>
        /// CharSet.Auto marshals strings as UTF-16 on Windows, which is why Register computes
        /// cbData as two bytes per character.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, BestFitMapping = false)]
        public static extern int RegSetValueEx(
           UIntPtr hKey,
           string lpValueName,
           int Reserved,
           Microsoft.Win32.RegistryValueKind dwType,
           string lpData,
           Int32 cbData
       );

        /// <summary>
        /// Access rights and WOW64 view flags for the samDesired arguments. They are combined with
        /// bitwise OR.
        /// </summary>
        [Flags]
        private enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// RegDeleteKeyEx takes a view flag. RegDeleteKey below is the fallback where that export
        /// does not exist.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, BestFitMapping = false)]
        internal static extern int RegDeleteKeyEx(UIntPtr hKey, string lpSubKey, int samDesired, int Reserved);

        [System.Runtime.InteropServices.DllImport("Advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, BestFitMapping = false)]
        internal static extern int RegDeleteKey(UIntPtr hKey, string lpSubKey);
        #endregion
    #region [ konstanty ]
    /// <summary>
    /// These are the predefined root key handle values of the Win32 registry API, passed as the
    /// hKey argument.
    /// </summary>
    public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
    public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
    #endregion
    #region [ vstupni metody ]
        public SetupRegister(ILog log, string strBasePath, int iDalteRiaMajorVersion)
            : base(log, strBasePath, iDalteRiaMajorVersion)
        { }

        /// <summary>
        /// The major version is left-padded to two digits, so version 9 gives
        /// Software\…\09.00.000\installdir and version 12 gives 12.00.000.
        /// </summary>
        private string DalteRiaRegistryKey
        {
            get
            {
                return string.Format(@"Software\Elvirio SQL\Rep++studio\{0}.00.000\installdir", m_iDalteRiaMajorVersion.ToString().PadLeft(2, '0'));
            }
        }

        /// <summary>
        /// Creates the key in the 64-bit view, or opens it if it already exists, and sets its
        /// default value to the base path. Returns true only when both steps succeed.
        /// </summary>
        public bool Register()
        {
            bool bRes = false;
            string strRegKey = DalteRiaRegistryKey;

            UInt32 uDisp;
            UIntPtr hSubKey;
            int iRes;
            // Write access plus WOW64_64Key stops a 32-bit process from being redirected into the
            // Wow6432Node view.
            int samDesired = (int)
                    (RegSAM.Write |
                     RegSAM.WOW64_64Key);
            iRes = RegCreateKeyEx(
                    HKEY_LOCAL_MACHINE,
                    strRegKey,
                    0,
                    null,
                    0,
                    samDesired,
                    IntPtr.Zero,
                    out hSubKey,
                    out uDisp);

            if (iRes == 0)
            {
                // A null value name targets the key's default value. Size is UTF-16 bytes plus the
                // terminator, so "C:\App" (6 chars) gives 14. The handle is left open.
                iRes = RegSetValueEx(hSubKey, null, 0, Microsoft.Win32.RegistryValueKind.String, m_strBasePath, m_strBasePath.Length * 2 + 2);
                if (iRes == 0)
                {
                    Log.LogDiag("Registry key '" + strRegKey + "' set to '" + m_strBasePath + "'");
                    bRes = true;
                }
                else
                    Log.LogError("Unable to set the value of the registry key '" + strRegKey + "'. Status = " + iRes.ToString());
            }
            else
                Log.LogError("Unable to create the registry key '" + strRegKey + "'. Status = " + iRes.ToString());
            return bRes;
        }

        /// <summary>
        /// A missing key counts as success with a warning, so uninstalling twice does not fail.
        /// </summary>
        public bool UnRegister()
        {
            bool bRes = false;
            // Starts at 2, the Win32 "file not found" code, which is also the value tested below
            // as "not registered".
            int iRes = 2;
            string strRegKey = DalteRiaRegistryKey;
            try
            {
                // Deletes from the 64-bit view, matching where Register created the key.
                iRes = RegDeleteKeyEx(HKEY_LOCAL_MACHINE, strRegKey, (int)RegSAM.WOW64_64Key, 0);
            }
            catch (System.EntryPointNotFoundException)
            {
                // XP dont have RegDeleteKeyEx so lets hope it runs on 64 bit registry...
                iRes = RegDeleteKey(HKEY_LOCAL_MACHINE, strRegKey);
            }

            // 0 means deleted and 2 means there was no key. Any other status is an error and
            // returns false.
            if (iRes == 0)
            {
                bRes = true;
                Log.LogDiag("Registry key '" + strRegKey + "' has been deleted");
            }
            else if (iRes == 2)
            {
                Log.LogWarning("Rep++ was not registred");
                bRes = true;
            }
            else
            {
                Log.LogError("Unable to delete the registry key '" + strRegKey + "'. Status = " + iRes.ToString());
            }
            return bRes;
        }
        #endregion
    }
}
