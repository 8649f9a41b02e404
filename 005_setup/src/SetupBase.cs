using System;

namespace setup
{
   /// <summary>
   ///   <para>The base class for setup</para>
   /// </summary>
   public abstract class SetupBase
   {
      /// <summary>
      /// Visual Studio versions handled by the setup
      /// </summary>
      public static VSInfo[] m_vsInfo =
      {
         new VSInfo() { m_eVersionMask = VSVersionList.VS2008, m_eVersion = VSVersion.VS2008 },
         new VSInfo() { m_eVersionMask = VSVersionList.VS2010, m_eVersion = VSVersion.VS2010 },
         new VSInfo() { m_eVersionMask = VSVersionList.VS2012, m_eVersion = VSVersion.VS2012 },
         new VSInfo() { m_eVersionMask = VSVersionList.VS2013, m_eVersion = VSVersion.VS2013 }
      };
      /// <summary>
      /// .Net Framework versions handled by the setup
      /// </summary>
      public static NetFWInfo[] m_netFWInfo =
      {
         new NetFWInfo() { m_eVersionMask = NetFrameworkVersionList.FW2_0, m_eVersion = NetFrameworkVersion.FW2_0 },
         new NetFWInfo() { m_eVersionMask = NetFrameworkVersionList.FW4_0, m_eVersion = NetFrameworkVersion.FW4_0 }
      };

      /// <summary>
      /// describe a VS setup or a VS add-on version
      /// </summary>
      public class VSInfo
      {
         /// <summary>
         /// Single-bit flag for this version; AddVersionMask and the install loops test membership
         /// with (list &amp; mask) == mask, so it must match the flag of the same name in
         /// VSVersionList.
         /// </summary>
         public VSVersionList m_eVersionMask;
         /// <summary>
         /// Index-style value passed to the version lookups, which throw ArgumentException for any
         /// value they do not list.
         /// </summary>
         public VSVersion m_eVersion;
      }
      /// <summary>
      /// describe a .Net Framework version
      /// </summary>
      public class NetFWInfo
      {
         public NetFrameworkVersionList m_eVersionMask;
         public NetFrameworkVersion m_eVersion;
      }

      /// <summary>
      /// Plain sequential values; a new entry also needs a case in GetVStudioVerNumber and
      /// GetFWVersion and a row in m_vsInfo, or lookups throw and install loops skip it.
      /// </summary>
      public enum VSVersion
      {
         VS2008 = 0,
         VS2010 = 1,
         VS2012 = 2,
         VS2013 = 3
      }

      /// <summary>
      /// Each version owns one bit so several can be combined; for example VS2010 | VS2013 is 2 | 8
      /// = 10, and a value of 0 means no version.
      /// </summary>
      [FlagsAttribute] 
      public enum VSVersionList
      {
         VS2008 = (1 << 0),
         VS2010 = (1 << 1),
         VS2012 = (1 << 2),
         VS2013 = (1 << 3)
      }

      /// <summary>
      /// One bit per framework so versions can be combined; kept parallel to NetFrameworkVersion
      /// through m_netFWInfo.
      /// </summary>
      [FlagsAttribute] 
      public enum NetFrameworkVersionList
      {
         FW2_0 = (1 << 0),
         FW4_0 = (1 << 1)
      }

      public enum ProcessorArchitecture
      {
         x86 = 0,
         x64 = 1
      }
      public enum NetFrameworkVersion
      {
         FW2_0 = 0,
         FW4_0 = 1,
      }

      protected string m_strBasePath;
      protected int m_iDalteRiaMajorVersion;

      /// <summary>
      /// Get reference to the object receiving the log
      /// </summary>
      public ILog Log { get; private set; }



      /// <summary>
      /// Get the base path of the installation, where bin, src and Wizards sub-directories can be found
      /// </summary>
      public string BasePath
      {
         get
         {
            return m_strBasePath;
         }
      }


      /// <summary>
      /// Get the path of the VSInstall zip files
      /// </summary>
      public string ZipPath
      {
         get
         {
            string strZipPath;

            strZipPath = System.IO.Path.Combine(m_strBasePath, "Wizards\\VSInstallFiles\\Zip");

            return strZipPath;
         }
      }

      /// <summary>
      /// Get the suffix of the installed dlls that only shows the major version of the object model
      /// </summary>
      public string DllSuffix1
      {
         get
         {
            // With a major version of 5 this gives "V5".
            return "V" + m_iDalteRiaMajorVersion.ToString(); 
         }
      }

      /// <summary>
      /// Get the suffix of the installed dlls that shows the minor and major version of the object model
      /// </summary>
      public string DllSuffix2
      {
         get
         {
            // Appends a literal "0" for the minor part; with a major version of 5 this gives
            // "V50", the suffix put into installed add-in file names and content.
            return "V" + m_iDalteRiaMajorVersion.ToString() + "0";
         }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="log">Object that receive the log</param>
      /// <param name="strBasePath">The base path of the installation</param>
      /// <param name="iDalteRiaMajorVersion">The major version of the object model</param>
      protected SetupBase(ILog log, string strBasePath, int iDalteRiaMajorVersion)
      {
         Log = log;
         m_strBasePath = strBasePath;
         m_iDalteRiaMajorVersion = iDalteRiaMajorVersion;
      }

      /// <summary>
      /// Add a versionlist in the already exiting mask, if it exists
      /// </summary>
      /// <param name="eVersionSupported">The supported version list where the version list is added to</param>
      /// <param name="eVersion">The version list to check if exists, to add</param>
      protected void AddVersionMask(ref VSVersionList eVersionSupported, VSVersion eVersion)
      {
         // Scans every entry rather than indexing, so an enum value with no row in m_vsInfo adds
         // nothing and leaves the mask unchanged.
         foreach (VSInfo info in m_vsInfo)
         {
            if (info.m_eVersion == eVersion)
            {
               eVersionSupported |= info.m_eVersionMask;
            }
         }
      }

      /// <summary>
      /// Get the version number of a VS version
      /// </summary>
      /// <param name="eVersion">The VS version to get the value of</param>
      public static string GetVStudioVerNumber(VSVersion eVersion)
      {
         // These are the registry and folder version keys; every other path lookup for a version
         // goes through here, so an unlisted value fails early with ArgumentException.
         switch (eVersion)
         {
            case VSVersion.VS2008:
               return "9.0";
            case VSVersion.VS2010:
               return "10.0";
            case VSVersion.VS2012:
               return "11.0";
            case VSVersion.VS2013:
               return "12.0";
            default:
               throw new ArgumentException("Unknown VS Version", "eVersion");
         }
      }

      /// <summary>
      /// Find the vs version in the registry and get its path
      /// </summary>
      /// <param name="eVersion">The VS version to get the path of</param>
      public static string GetVStudioBasePath(VSVersion eVersion)
      {
         // Returns null when the key or the ProductDir value is missing, and BuildInstallVSList
         // treats that null as "not installed".
         string strBasePath, strRegistry, strVerNumber;

         // Get the Visual Studio Path from the registry
         string strPattern = 
            IntPtr.Size == 4 ? @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\{0}\Setup\VS" :
                              @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{0}\Setup\VS";
         // IntPtr.Size is 4 in a 32-bit process, which reads the normal key; a 64-bit process has
         // to read the Wow6432Node view, where the 32-bit IDE registers itself.
         strVerNumber = GetVStudioVerNumber(eVersion);
         strRegistry = string.Format(strPattern, strVerNumber);
         strBasePath = (string) Microsoft.Win32.Registry.GetValue(strRegistry, "ProductDir", null);

         return strBasePath;
      }

      public static NetFrameworkVersion GetFWVersion(VSVersion eVersion)
      {
         // VS2008 maps to the 2.0 runtime family and every later listed version to 4.0; this
         // choice selects the assembly version and the sdnet subfolder.
         switch (eVersion)
         {
            case VSVersion.VS2008:
               return NetFrameworkVersion.FW2_0;
            case VSVersion.VS2010:
            case VSVersion.VS2012:
            case VSVersion.VS2013:
               return NetFrameworkVersion.FW4_0;
            default:
               throw new ArgumentException("Unknown Visual Studio Version", "eVersion");
         }
      }

      public static string GetFWVersionNumber(NetFrameworkVersion eFWVersion)
      {
         switch (eFWVersion)
         {
            case NetFrameworkVersion.FW2_0:
               return "2.0";
            case NetFrameworkVersion.FW4_0:
               return "4.0";
            default:
               throw new ArgumentException("Unknown .Net Framework Version", "eVersion");
         }
      }

      /// <summary>
      /// Highest framework release served by each runtime family: 2.0 covers up to 3.5 and 4.0
      /// covers up to 4.5.
      /// </summary>
      public static string GetFWEndVersionNumber(NetFrameworkVersion eFWVersion)
      {
         switch (eFWVersion)
         {
            case NetFrameworkVersion.FW2_0:
               return "3.5";
            case NetFrameworkVersion.FW4_0:
               return "4.5";
            default:
               throw new ArgumentException("Unknown .Net Framework Version", "eVersion");
         }
      }

      /// <summary>
      /// Find the vs version data path
      /// </summary>
      /// <param name="eVersion">The VS version to get the data path of</param>
      public static string GetVStudioDataPath(VSVersion eVersion)
      {
         string strDataPath, strVerNumber;

         strVerNumber = GetVStudioVerNumber(eVersion);
         // Machine-wide data folder, so files written beneath it apply to all users and writing
         // usually requires elevated rights.
         strDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         strDataPath = System.IO.Path.Combine(strDataPath, @"Microsoft\VisualStudio\" + strVerNumber);

         return strDataPath;
      }

      /// <summary>
      /// Find the vs version local application data path
      /// </summary>
      /// <param name="eVersion">The VS version to get the data path of</param>
      public static string GetVStudioLocalAppDataPath(VSVersion eVersion)
      {
         string strDataPath, strVerNumber;

         strVerNumber = GetVStudioVerNumber(eVersion);
         strDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
         strDataPath = System.IO.Path.Combine(strDataPath, @"Microsoft\VisualStudio\" + strVerNumber);
         return strDataPath;
      }

      public string GetDalteRiaAssemblyVersion(NetFrameworkVersion eFWVersion)
      {
         switch (eFWVersion)
         {
            case NetFrameworkVersion.FW2_0:
               return m_iDalteRiaMajorVersion.ToString() + ".2.0.0";
            case NetFrameworkVersion.FW4_0:
               return m_iDalteRiaMajorVersion.ToString() + ".3.0.0";
            default:
               throw new ArgumentException("Unknown .Net Framework version","eFWVersion");
         }
      }

      /// <summary>
      /// Determine the path where the dalteRia dlls are stored
      /// </summary>
      private string GetDalteRiaPath(NetFrameworkVersion eNetVersion, string strSubPath, bool bDebug)
      {
         // Stays null for a framework value not listed below, so callers have to handle a null
         // path.
         string strPath = null;
         string strNetVersionDir;

         switch (eNetVersion)
         {
            case NetFrameworkVersion.FW2_0:
               strNetVersionDir = "v20";
               break;
            case NetFrameworkVersion.FW4_0:
               strNetVersionDir = "v40";
               break;
            default:
               strNetVersionDir = null;
               break;
         }

         if (strNetVersionDir != null)
         {
            // Layout is <base>\bin\sdnet\v20|v40\<public|private>[\debug]; for example FW4_0
            // public debug gives <base>\bin\sdnet\v40\public\debug.
            strPath = System.IO.Path.Combine(m_strBasePath, "bin");
            strPath = System.IO.Path.Combine(strPath, "sdnet");
            strPath = System.IO.Path.Combine(strPath, strNetVersionDir);
            strPath = System.IO.Path.Combine(strPath, strSubPath);
            if (bDebug)
            {
               strPath = System.IO.Path.Combine(strPath, "debug");
            }
         }

         return strPath;
      }

      /// <summary>
      /// Determine the path where the dalteRia public dlls are stored
      /// </summary>
      /// <param name="eNetVersion">the .net version to search for</param>
      /// <param name="bDebug">True if debug</param>
      public string GetDalteRiaPublicPath(NetFrameworkVersion eNetVersion, bool bDebug)
      {
         return GetDalteRiaPath(eNetVersion, "public", bDebug);
      }

      /// <summary>
      /// Determine the path where the dalteRia private dlls are stored
      /// </summary>
      /// <param name="eNetVersion">the .net version to search for</param>
      /// <param name="bDebug">True if debug</param>
      public string GetDalteRiaPrivatePath(NetFrameworkVersion eNetVersion, bool bDebug)
      {
         return GetDalteRiaPath(eNetVersion, "private", bDebug);
      }

      /// <summary>
      /// Build the install vs version list including the installed and registered Visual Studio
      /// </summary>
      public static VSVersionList BuildInstallVSList(ILog log)
      {
         // Starts empty; a version's bit is set only when its registry ProductDir value exists.
         VSVersionList eVSVersionList = 0;
         string strMainVSPath;

         foreach(VSInfo info in m_vsInfo)
         {
            strMainVSPath = GetVStudioBasePath(info.m_eVersion);
            if (strMainVSPath != null)
            {
               eVSVersionList |= info.m_eVersionMask;
               // The log is optional here because the overload without parameters passes null.
               if (log != null)
               {
                  log.LogInfo(info.m_eVersion.ToString() + ": Found");
               }
            }
            else
            {
               if (log != null)
               {
                  log.LogInfo(info.m_eVersion.ToString() + ": Not found");
               }
            }
         }

         return eVSVersionList;
      }

      /// <summary>
      /// Build the install vs version list including the installed and registered Visual Studio
      /// </summary>
      public static VSVersionList BuildInstallVSList()
      {
         return BuildInstallVSList(null);
      }

      /// <summary>
      /// Execute an external program with its arguments
      /// Block until the program exits and get the return code and the redirected stdout and stderr
      /// </summary>
      /// <param name="strExe">Path to the executable</param>
      /// <param name="strArguments">Command line argument</param>
      protected int Execute(string strExe, string strArguments)
      {
         int iResult = -1;
         System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
         // With UseShellExecute false, WindowStyle has no effect; CreateNoWindow controls the
         // console window instead.
         startInfo.CreateNoWindow = false;
         // UseShellExecute must be false for the output redirection below to be allowed.
         startInfo.UseShellExecute = false;
         startInfo.FileName = strExe;
         startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
         startInfo.Arguments = strArguments;
         startInfo.RedirectStandardOutput = true;
         startInfo.RedirectStandardError = true;

         try
         {
            Log.LogDiag(string.Format("Starting process {0} with argument {1}", strExe, strArguments));
            using(System.Diagnostics.Process exeProcess = System.Diagnostics.Process.Start(startInfo))
            {
               // Stderr is collected asynchronously while stdout is read, so neither pipe can fill
               // up; both streams are logged only after the process has ended.
               System.Text.StringBuilder sbError = new System.Text.StringBuilder();
               exeProcess.ErrorDataReceived += (sender, args) => { if (args.Data != null) { lock (sbError) { sbError.AppendLine(args.Data); } } };
               exeProcess.BeginErrorReadLine();
               string strOutput = exeProcess.StandardOutput.ReadToEnd();
               exeProcess.WaitForExit();
               string strError;
               lock (sbError) { strError = sbError.ToString(); }
               iResult = exeProcess.ExitCode;

               Log.LogDiag("Process return the exit code " + iResult.ToString());

               if (strError.Trim() != "")
               {
                  Log.LogDiag(strError);
               }
               if (strOutput.Trim() != "")
               {
                  Log.LogDiag(strOutput);
               }
            }
         }
         catch (Exception e)
         {
            Log.LogError(string.Format("Cannot launch process {0}: {1}", strExe, e.Message));
            // A launch failure also returns -1, so a caller cannot tell it apart from a tool that
            // itself exited with -1.
            iResult = -1;
         }

         return iResult;
      }

      /// <summary>
      /// Execute a VS version with the given arguments
      /// </summary>
      /// <param name="eVersion">The VS version for which to excute the devenv</param>
      /// <param name="strArguments">Command line argument</param>
      protected int ExecuteDevEnv(VSVersion eVersion, string strArguments)
      {
         // Uses the registry path without a null check; when the version is absent, Path.Combine
         // receives null and throws ArgumentNullException, which the caller does not catch here.
         string strMainVSPath = GetVStudioBasePath(eVersion);
         strMainVSPath = System.IO.Path.Combine(strMainVSPath, @"Common7\IDE\devenv.exe");
         return Execute(strMainVSPath, strArguments);
      }

      /// <summary>
      /// Import a .reg file into the registry
      /// </summary>
      /// <param name="strRegistryFile">registry key to execute from a .reg file</param>
      protected virtual int ExecuteReg(string strRegistryFile)
      {
         int iResult;
         string strExePath = Environment.GetEnvironmentVariable("WinDir");
         // If SysWOW64 exists the OS is 64-bit, and the 32-bit reg.exe from it is used so that
         // imported keys go to the same registry view a 32-bit IDE reads.
         string strSubPath = System.IO.Path.Combine(strExePath, "SysWOW64");
         if (System.IO.Directory.Exists(strSubPath))
         {
            strSubPath = System.IO.Path.Combine(strSubPath, "reg.exe");
         }
         else
         {
            strSubPath = System.IO.Path.Combine(strExePath, @"system32\reg.exe");
         }

         // Quotes the file path so paths with spaces reach reg IMPORT as a single argument.
         iResult = Execute(strSubPath, @"IMPORT """ + strRegistryFile + @"""");
         if (iResult != 0)
         {
            Log.LogError("Unable to execute the register command for file '" + strRegistryFile + @"'");
         }
         return iResult;
      }
   }
}
