/*
 * Installs and removes debugger visualizer DLLs for each Visual Studio version known to the setup
 * base. ParseVisualizerXmlDoc first turns an XML node's child elements into VisualizerInfo
 * records, and those records then drive both InstallVisualizer and UninstallVisualizer. Install
 * copies each file from a private source folder, chosen by the framework version, into that Visual
 * Studio's Debugger\Visualizers folder, and uninstall deletes the copies. Both walk m_vsInfo and
 * act only on versions that are in the entry's supported flags and also in the intersection of
 * BuildInstallVSList with the caller's flags. Per-file failures are logged and turned into a false
 * result rather than stopping the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Microsoft.Win32;



namespace setup
{
    public class SetupVisualizer : SetupBase
    {
        /// <summary>
        /// One visualizer entry; m_strName may hold the $vsversion$ tag, which install replaces per
        /// Visual Studio version.
        /// </summary>
        public  class VisualizerInfo
        {
            public string m_strName;
            /// <summary>
            /// Flag set of versions this visualizer may go to; each VSInfo mask must be fully
            /// contained in it.
            /// </summary>
            public VSVersionList m_eSupportedVersion;
            /// <summary>
            /// When true, install skips the entry but uninstall still removes it.
            /// </summary>
            public bool m_bUninstallOnly;

            public VisualizerInfo(string strName, VSVersionList eSupportedVersion, bool bUninstallOnly)
            {
                m_strName = strName;
                m_eSupportedVersion = eSupportedVersion;
                m_bUninstallOnly = bUninstallOnly;
            }
        };

        public SetupVisualizer(ILog log, string strBasePath, int iDalteRiaMajorVersion)
            : base(log, strBasePath, iDalteRiaMajorVersion)
        {
        }

        /// <summary>
        /// Reads every element child as one entry and skips non-element children such as comments
        /// or text, so an empty node yields an empty array. If any element fails to parse, the
        /// error is logged with strErrorPrefix and null is returned instead of a partial array.
        /// </summary>
        public VisualizerInfo[] ParseVisualizerXmlDoc(XmlNode nodeAddInInfo, string strErrorPrefix)
        {
            VSVersionList eVersion;
            bool bUninstallOnly;
            VisualizerInfo[] visualizerInfos = null;
            List<VisualizerInfo> listVisualizerInfos = new List<VisualizerInfo>();

            foreach (XmlNode node in nodeAddInInfo.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement element = (XmlElement)node;

                string strName;
                string strError;
                // The checks short-circuit, so strError holds the message from the first attribute
                // that failed.
                if (!Utility.ParseXmlString(element, "FileName", false, out strName, out strError) ||
                    !Utility.ParseXmlEnum<VSVersionList>(element, "SupportedVersion", out eVersion, out strError) ||
                    !Utility.ParseXmlBool(element, "UninstallOnly", out bUninstallOnly, out strError))
                {
                    Log.LogError(strErrorPrefix + strError);
                    // Clearing the list before breaking discards entries already parsed, which
                    // makes the result null.
                    listVisualizerInfos = null;
                    break;
                }

                listVisualizerInfos.Add(new VisualizerInfo(strName, eVersion, bUninstallOnly));
            }

            visualizerInfos = listVisualizerInfos == null ? null : listVisualizerInfos.ToArray();
            return visualizerInfos;
        }

        /// <summary>
        /// Visualizers for a version live under that version's Visual Studio base path.
        /// </summary>
        private string GetVisualizerPath(VSVersion eVersion)
        {
            string strVisualizerPath = GetVStudioBasePath(eVersion);
            strVisualizerPath = Path.Combine(strVisualizerPath, @"Common7\Packages\Debugger\Visualizers");

            return strVisualizerPath;
        }

        /// <summary>
        /// Keeps only the bare file name and forces a .dll extension, e.g. "sub\Viz.pdb" becomes
        /// "Viz.dll".
        /// </summary>
        private string GetVisualizerDstFileName(string strFileName)
        {
            string strFilteredFileName;

            strFilteredFileName = Path.GetFileNameWithoutExtension(strFileName) + ".dll";
            return strFilteredFileName;
        }

        private string ReplaceVisualizerTag(string strName, string strSuffix)
        {
            string strFilteredName;

            // Every occurrence of the tag is replaced; an empty suffix simply removes it.
            strFilteredName = strName.Replace("$vsversion$", strSuffix);
            return strFilteredName;
        }

        public bool InstallVisualizer(VisualizerInfo[] visualizerInfos, bool bDebug, VSVersionList eVSVersionList)
        {
            bool bRet = true;
            string strDalteRiaPath;
            string strVisualizerName;
            string strVisualizerPath;
            string strVisualizerDstFileName;
            string strFilteredVisualizerName;
            string strFilteredDstFileName;
            string strSrcFile;
            string strDstFile;
            NetFrameworkVersion eNetFrameworkVersion;

            // Versions reported by BuildInstallVSList are masked by the caller's request; a zero
            // result is only logged, and the loop still runs but filters out every version.
            VSVersionList eVSInstall = BuildInstallVSList() & eVSVersionList;
            if (eVSInstall == 0)
            {
                Log.LogInfo("No Visual Studio on which to install");
            }

            foreach (VisualizerInfo AddInInfo in visualizerInfos)
            {
                // Filter out the visualizers that should only be uninstalled

                if (AddInInfo.m_bUninstallOnly)
                    continue;

                strVisualizerName = AddInInfo.m_strName;
                strVisualizerDstFileName = GetVisualizerDstFileName(AddInInfo.m_strName);

                foreach (VSInfo info in m_vsInfo)
                {
                    // Filter out visualizers depending on the VS flavor they can be installed on
                    if ((AddInInfo.m_eSupportedVersion & info.m_eVersionMask) != info.m_eVersionMask
                        || (eVSInstall & info.m_eVersionMask) != info.m_eVersionMask)
                    {
                        // Skipped unless all bits of this version's mask are set both in the
                        // supported flags and in eVSInstall; e.g. supported A|B with mask B
                        // passes, supported A with mask B does not.
                        continue;
                    }

                    // The source name takes the version name so each Visual Studio gets its own
                    // build, while the destination drops the tag: "Viz$vsversion$" with version X
                    // reads "VizX.dll" and writes "Viz.dll".
                    strFilteredVisualizerName = ReplaceVisualizerTag(strVisualizerName, info.m_eVersion.ToString());
                    strFilteredDstFileName = ReplaceVisualizerTag(strVisualizerDstFileName, "");

                    // The framework version of this Visual Studio picks which private folder,
                    // debug or release, supplies the source file.
                    eNetFrameworkVersion = GetFWVersion(info.m_eVersion);
                    strDalteRiaPath = GetDalteRiaPrivatePath(eNetFrameworkVersion, bDebug);
                    strSrcFile = Path.Combine(strDalteRiaPath, strFilteredVisualizerName);

                    strVisualizerPath = GetVisualizerPath(info.m_eVersion);
                    strDstFile = Path.Combine(strVisualizerPath, strFilteredDstFileName);
                    try
                    {
                        // Overwrite is allowed so a rerun replaces an existing copy.
                        File.Copy(strSrcFile, strDstFile, true);

                        // Make it writable to be able to overwrite it at next setup run
                        File.SetAttributes(strDstFile, FileAttributes.Normal);

                        Log.LogDiag(string.Format("Visualizer file '{0}' has been installed in sub dir {1}", strFilteredDstFileName, strVisualizerPath));

                        Log.LogInfo(string.Format("{1}: The Visualizer '{0}' has been installed", strFilteredDstFileName, info.m_eVersion.ToString()));
                    }
                    catch (Exception e)
                    {
                        // A failure for one version is recorded in bRet but the remaining versions
                        // and entries are still processed.
                        Log.LogError(string.Format("Unable to install the visualizer file {0} in the directory {1} - {2}",
                                                   strFilteredDstFileName, strVisualizerPath, e.Message));

                        bRet = false;
                    }
                }
            }
            return bRet;
        }

        public bool UninstallVisualizer(VisualizerInfo[] visualizerInfos, VSVersionList eVSVersionList)
        {
            bool bRet = true;
            string strVisualizerPath;
            string strVisualizerDstFileName;
            string strDstFile;

            VSVersionList eVSInstall = BuildInstallVSList() & eVSVersionList;
            if (eVSInstall == 0)
            {
                Log.LogInfo("No Visual Studio on which to uninstall");
            }

            foreach (VisualizerInfo AddInInfo in visualizerInfos)
            {
                foreach (VSInfo info in m_vsInfo)
                {
                    // Uses the same naming as install's destination, tag removed, so it finds the
                    // file install wrote.
                    strVisualizerDstFileName = ReplaceVisualizerTag(GetVisualizerDstFileName(AddInInfo.m_strName), "");

                    // Filter out visualizers depending on the VS flavor they can be uninstalled from
                    if ((AddInInfo.m_eSupportedVersion & info.m_eVersionMask) != info.m_eVersionMask
                        || (eVSInstall & info.m_eVersionMask) != info.m_eVersionMask)
                    {
                        continue;
                    }

                    strVisualizerPath = GetVisualizerPath(info.m_eVersion);
                    strDstFile = Path.Combine(strVisualizerPath, strVisualizerDstFileName);
                    // A missing file is only logged and does not make the result false.
                    if (File.Exists(strDstFile))
                    {
                        try
                        {
                            // Read-only files cannot be deleted by File.Delete, so attributes are
                            // reset first.
                            File.SetAttributes(strDstFile, FileAttributes.Normal);

                            File.Delete(strDstFile);
                            Log.LogDiag(string.Format("Visualizer file '{0}' has been deleted from sub dir {1}", strVisualizerDstFileName, strVisualizerPath));

                            Log.LogInfo(string.Format("{1}: The visualizer '{0}' has been uninstalled", strVisualizerDstFileName, info.m_eVersion.ToString()));
                        }
                        catch (Exception e)
                        {
                            Log.LogError(string.Format("Unable to uninstall the visualizer file {0} from the directory {1} - {2}",
                                                       strVisualizerDstFileName, strVisualizerPath, e.Message));

                            bRet = false;
                        }
                    }
                    else
                    {
                        Log.LogDiag(string.Format("Visualizer file '{0}' not found in sub dir {1}", strVisualizerDstFileName, strVisualizerPath));
                    }
                }
            }

            // True only if no delete threw; files that were not found do not count as failures.
            return bRet;
        }

    }
}
