/*
 * Installs and removes add-in description files for each Visual Studio version the setup handles.
 * ParseAddInXmlDoc turns the child elements of a configuration node into AddInInfo entries.
 * InstallAddIns copies each entry that is not uninstall-only from ZipPath into that version's data
 * Addins directory, replacing $ver$ in the file name and $vspath$ and $dllsuffix2$ in the content.
 * UninstallAddIns deletes the same suffixed files again. Both act on a version only when the
 * entry's supported mask, the caller's mask and the set of versions found in the registry all
 * contain it, and file operation failures are logged and turned into a false result.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace setup
{
   /// <summary>
   /// Helper to install or uninstall the .Net add-ins
   /// </summary>
   public class SetupAddIn : SetupBase 
   {
      /// <summary>
      /// One entry read from a configuration file: the file name pattern, which may contain $ver$,
      /// the mask of Visual Studio versions it supports, and whether it is only removed and never
      /// installed.
      /// </summary>
      public class AddInInfo
      {
         public string m_strName;
         public VSVersionList m_eSupportedVersion;
         public bool m_bUninstallOnly;

         public AddInInfo(string strName, VSVersionList eSupportedVersion, bool bUninstallOnly)
         {
            m_strName = strName;
            m_eSupportedVersion = eSupportedVersion;
            m_bUninstallOnly = bUninstallOnly;
         }
      }

      public SetupAddIn(ILog log, string strBasePath, int iDalteRiaMajorVersion) :
         base(log, strBasePath, iDalteRiaMajorVersion)
      {
      }

      /// <summary>
      /// Parse an xml file for the AddIn info list
      /// </summary>
      /// <param name="nodeAddInInfo">Base AddIn info node</param>
      /// <param name="strErrorPrefix">Error prefix description if any</param>
      /// <returns>The AddIn info list or null if any</returns>
      public AddInInfo[] ParseAddInXmlDoc(XmlNode nodeAddInInfo, string strErrorPrefix)
      {
         VSVersionList eVersion;
         bool bUninstallOnly;
         AddInInfo[] arrAddInInfo = null;
         List<AddInInfo> lstAddInInfo = new List<AddInInfo>();

         // Only element children are read, so comments and text between entries are skipped.
         foreach(XmlNode node in nodeAddInInfo.ChildNodes)
         {
            if (node.NodeType == XmlNodeType.Element)
            {
               XmlElement nodeElement = (XmlElement)node;
               string strName, strError;

               // Each element needs a FileName, a SupportedVersion enum value and an UninstallOnly
               // flag; the && chain stops at the first parse that fails, so strError holds that
               // parse's message.
               if (Utility.ParseXmlString(nodeElement, "FileName", false, out strName, out strError) &&
                   Utility.ParseXmlEnum<VSVersionList>(nodeElement, "SupportedVersion", out eVersion, out strError) &&
                   Utility.ParseXmlBool(nodeElement, "UninstallOnly", out bUninstallOnly, out strError))
               {
                  lstAddInInfo.Add(new AddInInfo(strName, eVersion, bUninstallOnly));
               }
               else
               {
                  Log.LogError(strErrorPrefix + strError);
                  // One bad element discards the whole list, so the caller gets null rather than a
                  // partial list; a node with no element children yields an empty array, not null.
                  lstAddInInfo = null;
                  break;
               }
            }
         }

         arrAddInInfo = (lstAddInInfo == null ? null : lstAddInInfo.ToArray());

         return arrAddInInfo;
      }

      /// <summary>
      /// Compute the directory of the AddIns (.addin) depending on the Visual Studio version
      /// </summary>
      /// <param name="eVersion">Visual Studio version</param>
      private string GetAddInPath(VSVersion eVersion)
      {
         string strPath;

         // For example, VS2010 gives CommonApplicationData\Microsoft\VisualStudio\10.0\Addins.
         strPath = System.IO.Path.Combine(GetVStudioDataPath(eVersion), @"Addins");

         return strPath;
      }

      /// <summary>
      /// Install an addin
      /// </summary>
      /// <param name="strSrcFile">Source file path</param>
      /// <param name="strDstFile">Destination File path</param>
      private bool InstallAddInFile(string strSrcFile, string strDstFile, string strDevEnv)
      {
         bool bResult;
         try
         {
            string strContent = System.IO.File.ReadAllText(strSrcFile);
            // $vspath$ becomes the Visual Studio install directory read from the registry, and
            // $dllsuffix2$ becomes, for major version 5, "V50".
            strContent = strContent.Replace("$vspath$", strDevEnv).Replace("$dllsuffix2$", DllSuffix2);
            // The destination is written as UTF-16 and replaces any existing file.
            System.IO.File.WriteAllText(strDstFile, strContent, System.Text.Encoding.Unicode);
            bResult = true;
         }
         catch (Exception e)
         {
            // Any read or write exception ends up here, so the caller only sees false and the
            // message is already logged.
            Log.LogError("Unable to copy the AddIn file into '" + strDstFile + "' - " + e.Message);
            bResult = false;
         }
         return bResult;
      }

      private string ReplaceAddInTag(string strName, string strSuffix)
      {
         // For example, "Foo$ver$.AddIn" with suffix "V50" gives "FooV50.AddIn", and with "" gives
         // "Foo.AddIn".
         string strResult = strName.Replace("$ver$", strSuffix);
         return strResult;
      }

      /// <summary>
      /// Install AddIns
      /// </summary>
      /// <param name="addInInfos">AddIn list to install</param>
      /// <param name="bDebug">The .Net wrapper Object model is a Debug version</param>
      /// <param name="eVSVersionList">The supported Visual versions by the wrapper</param>
      /// <returns>True if sucess, false if any error</returns>
      public bool InstallAddIns(AddInInfo[] addInInfos, bool bDebug, VSVersionList eVSVersionList)
      {
         bool bResult = true;
         string strAddInPath, strSrcDir, strSrcFileName, strDstFileName, strDstFilePath;
         // BuildInstallVSList queries the registry for every handled version; intersecting with
         // the caller's mask keeps only versions that are both installed and wanted, e.g.
         // installed VS2010|VS2012 and wanted VS2008|VS2010 give VS2010.
         VSVersionList eVSCurVersionList = BuildInstallVSList() & eVSVersionList;
         NetFrameworkVersion eFWVersion;

         // This is only logged: the loops still run, but the mask check skips every version and
         // the method returns true.
         if (eVSCurVersionList == 0)
         {
            Log.LogInfo("No Visual Studio on which to install");
         }

         strSrcDir = ZipPath;

         foreach(AddInInfo addInInfo in addInInfos)
         {
            // Uninstall-only entries are never installed, though UninstallAddIns still removes
            // them.
            if (addInInfo.m_bUninstallOnly == false)
            {
               foreach (VSInfo vsInfo in m_vsInfo)
               {
                  // The source name has the tag removed while the destination name gets the
                  // version suffix, so one file in the zip directory yields a versioned name per
                  // install; both are recomputed each pass because strSrcFileName is overwritten
                  // below.
                  strSrcFileName = ReplaceAddInTag(addInInfo.m_strName, "");
                  strDstFileName = ReplaceAddInTag(addInInfo.m_strName, DllSuffix2);

                  // Both masks must contain the whole version bit, e.g. supported VS2008|VS2010
                  // (3) against VS2012 (4) gives 3 & 4 = 0, so VS2012 is skipped.
                  if (((addInInfo.m_eSupportedVersion & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask) &&
                     ((eVSCurVersionList & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask))
                  {
                     eFWVersion = GetFWVersion(vsInfo.m_eVersion);
                     strSrcFileName = System.IO.Path.Combine(strSrcDir, strSrcFileName);

                     strAddInPath = GetAddInPath(vsInfo.m_eVersion);
                     strDstFilePath = System.IO.Path.Combine(strAddInPath, strDstFileName);

                     // Install the AddIn file
                     try
                     {
                        // Creates the Addins directory and any missing parents; an existing
                        // directory is left as is.
                        System.IO.Directory.CreateDirectory(strAddInPath);
                        // This version passed the installed-mask check, which relies on this same
                        // registry lookup returning a path.
                        string strDevEnv = GetVStudioBasePath(vsInfo.m_eVersion);
                        if (InstallAddInFile(strSrcFileName, strDstFilePath, strDevEnv))
                        {
                           Log.LogDiag(string.Format("AddIn file '{0}' has been installed in sub dir {1}", strDstFileName, strAddInPath));
                           Log.LogInfo(string.Format("{1}: The AddIn '{0}' has been installed", strDstFileName, vsInfo.m_eVersion.ToString()));
                        }
                        else
                        {
                            // The error was already logged by InstallAddInFile; the loop carries
                            // on with the remaining versions and entries.
                            bResult = false;
                        }
                     }
                     catch (Exception e)
                     {
                        Log.LogError(string.Format("Unable to install the AddIn file {0} in the directory {1} - {2}", strDstFileName, strAddInPath, e.Message));
                        bResult = false;
                     }
                  }
               }
            }
         }

         return bResult;
      }

      /// <summary>
      /// Uninstall some AddIns
      /// </summary>
      /// <param name="addInInfos">AddIn list to uninstall</param>
      /// <param name="eVSVersionList">The supported Visual Studio versions</param>
      /// <returns>True if success, false if any error</returns>
      public bool UninstallAddIns(AddInInfo[] addInInfos, VSVersionList eVSVersionList)
      {
         bool bResult = true;
         string strAddInPath, strAddInFileName, strAddInFilePath;
         VSVersionList eVSCurVersionList = BuildInstallVSList() & eVSVersionList;
         
         if (eVSCurVersionList == 0)
         {
            Log.LogInfo("No Visual Studio on which to uninstall");
         }

         // Unlike install, entries flagged uninstall-only are processed here too.
         foreach (AddInInfo addInInfo in addInInfos)
         {
            foreach (VSInfo vsInfo in m_vsInfo)
            {
               // Only the suffixed name is deleted, matching the destination name used at install
               // time.
               strAddInFileName = ReplaceAddInTag(addInInfo.m_strName, DllSuffix2);


               if (((addInInfo.m_eSupportedVersion & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask) &&
                  ((eVSCurVersionList & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask))
               {
                  strAddInPath = GetAddInPath(vsInfo.m_eVersion);
                  strAddInFilePath = System.IO.Path.Combine(strAddInPath, strAddInFileName);

                  // Uninstall the Addin
                  if (System.IO.File.Exists(strAddInFilePath))
                  {
                     try
                     {
                        // File.Delete fails on a read-only file, so the attributes are reset
                        // first.
                        System.IO.File.SetAttributes(strAddInFilePath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(strAddInFilePath);
                        Log.LogDiag(string.Format("AddIn file '{0}' has been deleted from sub dir {1}", strAddInFileName, strAddInPath));
                        Log.LogInfo(string.Format("{1} The AddIn '{0}' has been uninstalled", strAddInFileName, vsInfo.m_eVersion.ToString()));
                     }
                     catch (Exception e)
                     {
                        Log.LogError(string.Format("Unable to uninstall the AddIn file {0} from the directory {1} - {2}", strAddInFileName, strAddInPath, e.Message));
                        bResult = false;
                     }
                  }
                  else
                  {
                     Log.LogDiag(string.Format("AddIn file '{0}' not found in sub dir {1}", strAddInFileName, strAddInPath));
                  }
               }
            }
         }

         return bResult;
      }
   }
}
