/*
 * Installs, removes and writes packaging rules for Visual Studio project and item template wizards
 * described by XML entries. ParseWizardXmlDoc turns each entry into a WizardInfo record, and
 * InstallWizards, UninstallWizards and UpdateMakeFile are all driven by those records. Install and
 * uninstall walk each matching combination of wizard, selected Visual Studio version and language.
 * For each one, ReplaceZipTag expands the file name and GetWizardDestinationPath resolves the
 * target folder, after which optional registry files run and each version gets a final connector
 * and devenv template step. UpdateMakeFile rewrites the block between two markers of a makefile
 * from the same records, while version paths, the zip folder, the DLL suffix and process helpers
 * come from SetupBase.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Text;
using System.Xml;

namespace setup
{
    public class SetupWizard : SetupBase
    {
        /// <summary>
        /// Holds one parsed wizard entry; ParseWizardXmlDoc builds these and the install, uninstall
        /// and makefile code only read them.
        /// </summary>
        public class WizardInfo
        {
            /// <summary>
            /// Template file or folder name, which may carry the $vsversion$, $lang$ and $ver$ tags
            /// that ReplaceZipTag fills per version and language.
            /// </summary>
            public String m_strZipFileName;
            /// <summary>
            /// Used only by the makefile generator; when null or empty the source folder name falls
            /// back to the zip name stripped by GetPureZipName.
            /// </summary>
            public String m_strZipSourceDirectory;
            /// <summary>
            /// Version bit mask; a version is handled only when every bit of its VSInfo mask is set
            /// here.
            /// </summary>
            public VSVersionList m_eSupportedVersion;
            /// <summary>
            /// Empty when the entry has no registry files; otherwise a .reg file run during
            /// install, with relative names resolved against ZipPath by ExecuteReg.
            /// </summary>
            public String m_strRegFileName;
            /// <summary>
            /// Counterpart of m_strRegFileName, run during uninstall; it is empty exactly when
            /// m_strRegFileName is empty, as ParseWizardXmlDoc sets both together.
            /// </summary>
            public String m_strUnregFileName;
            /// <summary>
            /// When true, InstallWizards and GenerateMakefilePart skip the entry, but
            /// UninstallWizards still removes it.
            /// </summary>
            public Boolean m_bUninstallOnly;
            /// <summary>
            /// Language bit mask tested against each m_langInfo entry; each matching bit gives one
            /// language pass.
            /// </summary>
            public WizardLanguageList m_eLanguages;
            /// <summary>
            /// Target sub-folders from the ';'-separated SubDirectory value; an empty value gives
            /// one empty entry, meaning the language folder itself, and a leading '+' or '!'
            /// changes how GetWizardDestinationPath treats an entry.
            /// </summary>
            public String[] m_arrSubDir;
            public WizardType m_eWizardType;
            public WizardInfo(String strZipFileName, String strZipSourceDirectory, VSVersionList eSupportedVersion, String strRegFileName,
                String strUnregFileName, Boolean bUninstallOnly, WizardLanguageList eLanguages, String[] arrSubDir, WizardType eWizardType)
            {
                m_strZipFileName = strZipFileName;
                m_strZipSourceDirectory = strZipSourceDirectory;
                m_eSupportedVersion = eSupportedVersion;
                m_strRegFileName = strRegFileName;
                m_strUnregFileName = strUnregFileName;
                m_bUninstallOnly = bUninstallOnly;
                m_eLanguages = eLanguages;
                m_arrSubDir = arrSubDir;
                m_eWizardType = eWizardType;
            }
        }

        /// <summary>
        /// Pairs one flag bit of WizardLanguageList with the matching WizardLanguage value, so
        /// loops over m_langInfo can test a wizard's mask and then pass a single language on.
        /// </summary>
        public class LangInfo
        {
            public WizardLanguageList m_eLangMask;
            public WizardLanguage m_eLang;
        }

        /// <summary>
        /// Single-language values used for folder and tag lookups; GetWizardDestinationPath throws
        /// on None and GetLangTag returns null for it.
        /// </summary>
        public enum WizardLanguage
        {
            None = 0,
            CSharp = 1,
            VisualBasic = 2,
            WebCSharp = 3,
            WebVisualBasic = 4,
        }

        /// <summary>
        /// Powers of two so one wizard can target several languages; the numbers differ from
        /// WizardLanguage, e.g. WebCSharp is 4 here while 4 in WizardLanguage is WebVisualBasic, so
        /// m_langInfo maps between them instead of a cast.
        /// </summary>
        [Flags]
        public enum WizardLanguageList
        {
            CSharp = 1,
            VisualBasic = 2,
            WebCSharp = 4,
            WebVisualBasic = 8,
        }

        /// <summary>
        /// GetWizardDestinationPath accepts only Project and Item; None makes it throw once a base
        /// path is found.
        /// </summary>
        public enum WizardType
        {
            None = 0,
            Project = 1,
            Item = 2,
        }

        /// <summary>
        /// Replaced by the VSVersion name in zip names, registry file names and registry file
        /// contents.
        /// </summary>
        private const String m_strVsVersionTag = "$vsversion$";
        /// <summary>
        /// Replaced by the Visual Studio base path in registry file contents, with doubled
        /// backslashes there, and in sub-folder entries starting with '!'.
        /// </summary>
        private const String m_strVsPathTag = "$vspath$";
        /// <summary>
        /// The order here is the order in which languages are processed; in the makefile it also
        /// decides that C# is handled before Web C#, which shares its CS tag.
        /// </summary>
        public static LangInfo[] m_langInfo = new LangInfo[]
            {
                new LangInfo() {m_eLangMask = WizardLanguageList.CSharp, m_eLang = WizardLanguage.CSharp,},
                new LangInfo() {m_eLangMask = WizardLanguageList.VisualBasic, m_eLang = WizardLanguage.VisualBasic,},
                new LangInfo() {m_eLangMask = WizardLanguageList.WebCSharp, m_eLang = WizardLanguage.WebCSharp,},
                new LangInfo() {m_eLangMask = WizardLanguageList.WebVisualBasic, m_eLang = WizardLanguage.WebVisualBasic,},
            };

        public SetupWizard(ILog log, String strBasePath, Int32 iDalteRiaMajorVersion)
            : base(log, strBasePath, iDalteRiaMajorVersion)
        {
        }

        /// <summary>
        /// Reads each element child of nodeWizardInfo as one wizard, skipping non-element children
        /// such as comments or whitespace. All eight values must parse, checked in the listed
        /// order, or the first failure's message is logged with strErrorPrefix and the whole result
        /// is null rather than a partial array. A node without element children yields an empty
        /// array, not null.
        /// </summary>
        public WizardInfo[] ParseWizardXmlDoc(XmlNode nodeWizardInfo, String strErrorPrefix)
        {
            String strZipFileName, strZipSourceDir, strRegFileName, strRegFile, strRegUnFile, strSubDir, scRes;
            String[] arrRegNames;
            VSVersionList eSupported;
            Boolean bUninstallOnly;
            WizardLanguageList eLanguages;
            WizardType eWizardType;
            WizardInfo[] arrWizardInfo = null;
            List<WizardInfo> lstWizardInfo = new List<WizardInfo>();

            foreach (XmlNode node in nodeWizardInfo.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement nodeWizard = (XmlElement)node;
                    if (Utility.ParseXmlString(nodeWizard, "WizardFileName", false, out strZipFileName, out scRes) &&
                        Utility.ParseXmlString(nodeWizard, "ZipSourceDirectory", true, out strZipSourceDir, out scRes) &&
                        Utility.ParseXmlEnum<VSVersionList>(nodeWizard, "SupportedVersion", out eSupported, out scRes) &&
                        Utility.ParseXmlString(nodeWizard, "RegistryFileNames", true, out strRegFileName, out scRes) &&
                        Utility.ParseXmlBool(nodeWizard, "UninstallOnly", out bUninstallOnly, out scRes) &&
                        Utility.ParseXmlEnum<WizardLanguageList>(nodeWizard, "Languages", out eLanguages, out scRes) &&
                        Utility.ParseXmlString(nodeWizard, "SubDirectory", true, out strSubDir, out scRes) &&
                        Utility.ParseXmlEnum<WizardType>(nodeWizard, "WizardType", out eWizardType, out scRes))
                    {
                        // A blank or whitespace-only RegistryFileNames means no registry work;
                        // both names become empty, which InstallWizards and UninstallWizards test
                        // with != String.Empty.
                        if (strRegFileName.Trim() == String.Empty)
                        {
                            strRegFile = "";
                            strRegUnFile = "";
                        }
                        else
                        {
                            // Exactly one comma is required: "in.reg,out.reg" gives register file
                            // in.reg and unregister file out.reg, while "in.reg" or "a,b,c" abort
                            // the whole parse. The parts are not trimmed, so spaces around the
                            // comma stay in the names.
                            arrRegNames = strRegFileName.Split(',');
                            if (arrRegNames.Length != 2)
                            {
                                Log.LogError(strErrorPrefix + "Bad RegistryFileNames specification. Must be empty or two file names separated by a ','");
                                lstWizardInfo = null;
                                break;
                            }

                            strRegFile = arrRegNames[0];
                            strRegUnFile = arrRegNames[1];
                        }

                        // SubDirectory is split on ';' here, so "A;+B" places the template in A
                        // and in B, the latter created if missing.
                        lstWizardInfo.Add(new WizardInfo(strZipFileName, strZipSourceDir, eSupported, strRegFile, strRegUnFile, bUninstallOnly,
                            eLanguages, strSubDir.Split(';'), eWizardType));
                    }
                    else
                    {
                        Log.LogError(strErrorPrefix + scRes);
                        lstWizardInfo = null;
                        break;
                    }
                }
            }

            // A null list marks a failed parse, so the caller gets null instead of an array.
            arrWizardInfo = lstWizardInfo == null ? null : lstWizardInfo.ToArray();
            return arrWizardInfo;
        }

        /// <summary>
        /// Builds &lt;base&gt;\Common7\IDE\&lt;ProjectTemplates or
        /// ItemTemplates&gt;\&lt;language&gt;[\strSubDir]; e.g. base C:\VS, CSharp, Project and
        /// sub-folder "Foo" give C:\VS\Common7\IDE\ProjectTemplates\CSharp\Foo. Returns false only
        /// when the folder must already exist and does not; bCreatePath tells the caller to create
        /// it instead. With no base path for eVersion it returns true with a null strDestPath and
        /// skips the language and type checks.
        /// </summary>
        public Boolean GetWizardDestinationPath(VSVersion eVersion, WizardLanguage eLanguage, WizardType eWizardType, String strSubDir, out Boolean bCreatePath, out String strDestPath)
        {
            Boolean bRes = true;
            String strLanguage, strType;
            Boolean bVsPathTag = false;

            bCreatePath = false;
            // The raw base path is kept because a '!' sub-folder replaces $vspath$ with it instead
            // of appending to the built path.
            String strVsPath = GetVStudioBasePath(eVersion);
            strDestPath = strVsPath;
            if (strDestPath != null)
            {

                // Set the Common 7\IDE Suffix
                strDestPath = Path.Combine(strDestPath, "Common7\\IDE");

                // Set langauge directory
                switch (eLanguage)
                {
                    case WizardLanguage.CSharp:
                        strLanguage = "CSharp";
                        break;
                    case WizardLanguage.VisualBasic:
                        strLanguage = "VisualBasic";
                        break;
                    case WizardLanguage.WebCSharp:
                        strLanguage = "Web\\CSharp";
                        break;
                    case WizardLanguage.WebVisualBasic:
                        strLanguage = "Web\\VisualBasic";
                        break;
                    // Callers in this class pass languages from m_langInfo, which lists only the
                    // four real languages, so this branch is reached only through a direct call
                    // with None or another value.
                    default:
                        throw new ArgumentException("Bad language type", "eLanguage");
                }

                // Set Project directory
                switch (eWizardType)
                {
                    case WizardType.Project:
                        strType = "ProjectTemplates";
                        break;
                    case WizardType.Item:
                        strType = "ItemTemplates";
                        break;
                    // WizardType.None lands here; InstallWizards and UninstallWizards call this
                    // method outside their try blocks, so the exception leaves them.
                    default:
                        throw new ArgumentException("Bad wizard type", "eWizardType");
                }

                // Set the path till the Project/Item templates
                strDestPath = Path.Combine(strDestPath, strType);

                // Append language if any
                if (strLanguage != "")
                {
                    strDestPath = Path.Combine(strDestPath, strLanguage);
                }

                // An empty entry, as produced by an empty SubDirectory value, leaves the path at
                // the language folder.
                if (strSubDir != "")
                {
                    // Check if need to create, even if not existing
                    if (strSubDir[0] == '+')
                    {
                        strSubDir = strSubDir.Substring(1);
                        bCreatePath = true;
                    }
                    else if (strSubDir[0] == '!')
                    {
                        // '!' turns the rest into a complete path of its own with $vspath$
                        // expanded, e.g. "!$vspath$\Extra" with base C:\VS gives C:\VS\Extra; the
                        // template and language folders are dropped.
                        strSubDir = strSubDir.Substring(1);
                        bVsPathTag = true;
                        bCreatePath = true;
                    }

                    if (bVsPathTag)
                    {
                        strDestPath = strSubDir.Replace(m_strVsPathTag, strVsPath);
                    }
                    else
                    {
                        strDestPath = Path.Combine(strDestPath, strSubDir);
                    }

                }
                // Existence is checked only when the caller will not create the folder, so a '+'
                // or '!' entry returns true even when the path is missing.
                if ((bCreatePath == false) && Directory.Exists(strDestPath) == false)
                {
                    bRes = false;
                }
            }
            return bRes;
        }

        #region Install related functions

        /// <summary>
        /// Deletes the connector assembly from the PublicAssemblies folder of the given version;
        /// the name must match the one InstallVSNetConnector copies, including DllSuffix2. With no
        /// base path for the version nothing happens and true is returned. File.Delete does not
        /// throw for a file that is already gone from an existing folder, so that case still counts
        /// as success.
        /// </summary>
        private Boolean UninstallVSNetConnector(VSVersion eVersion)
        {
            Boolean bRes = true;

            NetFrameworkVersion eFwVer = GetFWVersion(eVersion);
            String strVsPath = GetVStudioBasePath(eVersion);

            if (strVsPath != null)
            {
                String strTarFile = "DalteRia.Wizard.VSNetConnector" + DllSuffix2 + ".dll";
                strVsPath = Path.Combine(strVsPath, "Common7\\IDE\\PublicAssemblies\\" + strTarFile);
                try
                {
                    File.Delete(strVsPath);
                    Log.LogDiag("Connector uninstalled for " + eVersion.ToString());
                }
                catch (Exception err)
                {
                    Log.LogError("Error uninstalling the connector for " + eVersion.ToString() + " - " + err.Message);
                    bRes = false;
                }
            }
            return bRes;

        }

        /// <summary>
        /// Copies the connector assembly from the private folder chosen by the version's framework
        /// and bDebug into PublicAssemblies, overwriting any existing copy. Any exception is logged
        /// and turned into false so callers can carry on with other versions.
        /// </summary>
        private Boolean InstallVSNetConnector(VSVersion eVersion, Boolean bDebug)
        {
            Boolean bRes = true;

            NetFrameworkVersion eFwVer = GetFWVersion(eVersion);
            String strVsPath = GetVStudioBasePath(eVersion);

            if (strVsPath != null)
            {
                String strDalteRiaPath, strTarFile, strSrcFile;
                strTarFile = "DalteRia.Wizard.VSNetConnector" + DllSuffix2 + ".dll";
                strVsPath = Path.Combine(strVsPath, "Common7\\IDE\\PublicAssemblies\\" + strTarFile);

                strDalteRiaPath = GetDalteRiaPrivatePath(eFwVer, bDebug);
                strSrcFile = Path.Combine(strDalteRiaPath, strTarFile);
                try
                {
                    File.Copy(strSrcFile, strVsPath, true);
                    // Clearing attributes such as read-only keeps later overwrites by File.Copy
                    // and deletes by UninstallVSNetConnector from failing on this file.
                    File.SetAttributes(strVsPath, FileAttributes.Normal);
                    Log.LogDiag("Connector installed for " + eVersion.ToString());
                }
                catch (Exception err)
                {
                    Log.LogError("Error installing the connector for " + eVersion.ToString() + " - " + err.Message);
                    bRes = false;
                }
            }
            return bRes;
        }

        #endregion // Install related functions

        #region Install

        /// <summary>
        /// Maps the desktop and web variant of a language to the same tag, so CSharp and WebCSharp
        /// both give "CS"; None gives null.
        /// </summary>
        protected String GetLangTag(WizardLanguage eWizLang)
        {
            String strLangTag = null;
            switch (eWizLang)
            {
                case WizardLanguage.CSharp:
                case WizardLanguage.WebCSharp:
                    strLangTag = "CS";
                    break;
                case WizardLanguage.VisualBasic:
                case WizardLanguage.WebVisualBasic:
                    strLangTag = "VB";
                    break;
                default:
                    // should not get here!
                    break;
            }
            return strLangTag;
        }

        /// <remarks>
        /// This routine has two purposes:
        /// <list type="bullet">
        /// <item><description>Generate at runtime (and try to deliver) the ZipFilName (for 
        /// installation/uninstallation)</description></item>
        /// <item><description>Generate at runtime (and try to deliver) the ZipFilName (for 
        /// the Makefile)</description></item>
        /// </list></remarks>
        private String ReplaceZipTag(String strFileName, String strVersion, String strLang, String strSuffix)
        {
            // Tags are replaced one after another: name "Tpl$vsversion$$lang$$ver$.zip" with
            // version "", lang "CS" and suffix "" gives "TplCS.zip". The makefile passes
            // "$(ZipSuffix)" as suffix so make fills it in, while install and uninstall pass
            // DllSuffix2.
            String strNewName = strFileName.Replace(m_strVsVersionTag, strVersion);
            strNewName = strNewName.Replace("$lang$", strLang);
            strNewName = strNewName.Replace("$ver$", strSuffix);
            return strNewName;
        }

        /// <summary>
        /// Fills the tags for one concrete version and language; if GetLangTag returns null,
        /// String.Replace with a null value removes $lang$ from the name.
        /// </summary>
        protected string ReplaceZipTag(String strFileName, VSVersion eVersion, WizardLanguage eWizLang)
        {
            String strLang = GetLangTag(eWizLang);
            String strVersion = eVersion.ToString();
            String strNewName = ReplaceZipTag(strFileName, strVersion, strLang, DllSuffix2);
            return strNewName;
        }


        /// <summary>
        /// Runs one registry file for a version: $vsversion$ in the file name is expanded, a
        /// relative name is looked up under ZipPath, and a tag-expanded temporary copy is run
        /// through the base ExecuteReg overload, whose exit code 0 means success. Exceptions from
        /// reading or running the file are not caught here and reach InstallWizards or
        /// UninstallWizards.
        /// </summary>
        private Boolean ExecuteReg(String strRegFile, VSVersion eVersion)
        {
            strRegFile = strRegFile.Replace(m_strVsVersionTag, eVersion.ToString());
            if (!Path.IsPathRooted(strRegFile))
            {
                // The filename isn't completed with a path, generate it by using the zip path
                String strZipPath = ZipPath;
                strRegFile = Path.Combine(strZipPath, strRegFile);
            }
            Boolean bRes;
            String strTempRegFile = null;
            try
            {
                strTempRegFile = CreateTempRegFile(strRegFile, eVersion);
                bRes = ExecuteReg(strTempRegFile) == 0;
            }
            finally
            {
                // The finally block removes the temporary copy even when running it throws; if
                // CreateTempRegFile itself throws, the name is still null and nothing is deleted.
                if (strTempRegFile != null)
                {
                    File.Delete(strTempRegFile);
                }
            }
            return bRes;
        }

        private String CreateTempRegFile(String strRegFile, VSVersion eVersion)
        {
            String strTempFile = Path.GetTempFileName();
            // Replacing .tmp with .reg gives the file a .reg name; the content is written to that
            // new name below.
            strTempFile = strTempFile.Replace(".tmp", ".reg");

            String strFileContent = File.ReadAllText(strRegFile);
            // The base path has its backslashes doubled because string values in .reg files escape
            // backslashes, e.g. C:\VS becomes C:\\VS.
            strFileContent = strFileContent
                                .Replace(m_strVsVersionTag, eVersion.ToString())
                                .Replace(m_strVsPathTag, GetVStudioBasePath(eVersion).Replace("\\", "\\\\"));

            File.WriteAllText(strTempFile, strFileContent);

            return strTempFile;
        }

        /// <summary>
        /// Runs the per-version finishing steps after the template copies: the connector is
        /// installed first, then devenv /installvstemplates unless bNoRegistration is set. The
        /// second step runs even if the first fails, and either failure makes the result false.
        /// </summary>
        public Boolean InstallWizardsPlumbing(VSVersion eVersion, Boolean bDebug, Boolean bNoRegistration)
        {
            Boolean bRes = InstallVSNetConnector(eVersion, bDebug);

            if (!bNoRegistration)
            {
                int iExitCode = ExecuteDevEnv(eVersion, "/installvstemplates");
                if (iExitCode != 0)
                {
                    Log.LogError(eVersion.ToString() + ": Unable to register the new wizards");
                    bRes = false;
                }
                else
                {
                    Log.LogInfo(eVersion.ToString() + ": The new wizards have been registred");
                }
            }
            return bRes;
        }

        /// <summary>
        /// Copies a directory with its files and sub directories.
        /// </summary>
        /// <param name="sourceDir">Source Directory</param>
        /// <param name="targetDir">Destination directory.</param> 		
        private void CopyDirectory(String sourceDir, String targetDir)
        {
            // Create the target directory
            Directory.CreateDirectory(targetDir);
            String strTempFileName;

            // Cycle through the files
            String[] files = Directory.GetFiles(sourceDir);
            // Files are overwritten and reset to Normal attributes, as single template files are;
            // files already in targetDir that are absent from sourceDir are left in place.
            for (Int32 i = 0; i < files.Length; i++)
            {
                strTempFileName = files[i];
                String destFile = Path.Combine(targetDir, Path.GetFileName(strTempFileName));
                File.Copy(strTempFileName, destFile, true);
                File.SetAttributes(destFile, FileAttributes.Normal);
            }
            // Cycle through the directories
            String[] directories = Directory.GetDirectories(sourceDir);
            // Recursing into each sub-folder mirrors the whole tree of a folder template under
            // targetDir.
            for (Int32 i = 0; i < directories.Length; ++i)
            {
                strTempFileName = directories[i];
                CopyDirectory(strTempFileName, Path.Combine(targetDir, Path.GetFileName(strTempFileName)));
            }
        }

        /// <summary>
        /// For each wizard that is not uninstall-only, each version both supported by the wizard
        /// and selected and installed, and each of the wizard's languages, copies the expanded
        /// template from ZipPath into every destination sub-folder. Failures are logged and make
        /// the result false but never stop the remaining copies; a missing destination folder only
        /// logs a warning and leaves the result unchanged.
        /// </summary>
        public Boolean InstallWizards(WizardInfo[] wizardInfos, Boolean bDebug, Boolean bNoRegistration, VSVersionList eVSVersionList)
        {
            Boolean bRes = true;
            VSVersionList eVsInstalled;
            Boolean bCreatePath;

            // Only versions both reported installed by BuildInstallVSList and requested in
            // eVSVersionList are meant to be touched; an empty set is only logged and processing
            // continues with it.
            eVsInstalled = BuildInstallVSList() & eVSVersionList;
            if (eVsInstalled == 0)
            {
                Log.LogInfo("No Visual Studio selected on which to install");
            }

            String strZipPath = ZipPath, strSrcFile, strDestFile, strDestDir, strZipFileName, strDestFileName;
            Boolean bIsDirectory;

            // Merge VS and Lang
            foreach (WizardInfo wizInfo in wizardInfos)
            {
                if (wizInfo.m_bUninstallOnly == false)
                {
                    // The test below requires all bits of each VSInfo mask in both the wizard's
                    // supported set and eVsInstalled.
                    foreach (VSInfo vsInfo in m_vsInfo)
                    {
                        // Versions match ?
                        if ((wizInfo.m_eSupportedVersion & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask &&
                            (eVsInstalled & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                        {
                            foreach (LangInfo langInfo in m_langInfo)
                            {
                                // Language match ?
                                if ((wizInfo.m_eLanguages & langInfo.m_eLangMask) == langInfo.m_eLangMask)
                                {
                                    // Let's copy our file in VS under Project/ItemTemplates
                                    strZipFileName = ReplaceZipTag(wizInfo.m_strZipFileName, vsInfo.m_eVersion, langInfo.m_eLang);
                                    // Source and destination names are the same expanded name, so
                                    // a template keeps its name in the target folder.
                                    strDestFileName = ReplaceZipTag(wizInfo.m_strZipFileName, vsInfo.m_eVersion, langInfo.m_eLang);
                                    strSrcFile = Path.Combine(strZipPath, strZipFileName);
                                    // A template may be a single file or a whole folder; a folder
                                    // is copied recursively below.
                                    bIsDirectory = Directory.Exists(strSrcFile);
                                    if (File.Exists(strSrcFile) || bIsDirectory)
                                    {
                                        foreach (String strSubDir in wizInfo.m_arrSubDir)
                                        {
                                            // Each sub-folder entry is resolved separately, so one
                                            // template can be placed in several folders.
                                            if (GetWizardDestinationPath(vsInfo.m_eVersion, langInfo.m_eLang, wizInfo.m_eWizardType, strSubDir, out bCreatePath, out strDestDir) == false)
                                            {
                                                Log.LogWarning(String.Format("The wizard {0} for Visual Studio {1}: Directory not found '{2}'", strZipFileName, vsInfo.m_eVersion.ToString(), strDestDir));
                                            }
                                            else
                                            {
                                                strDestFile = Path.Combine(strDestDir, strDestFileName);
                                                try
                                                {
                                                    // CopyDirectory creates the target folder chain
                                                    // itself, so bCreatePath matters only for single
                                                    // files; for a file whose folder must exist,
                                                    // GetWizardDestinationPath has already checked it.
                                                    if (bIsDirectory)
                                                    {
                                                        CopyDirectory(strSrcFile, strDestFile);
                                                    }
                                                    else
                                                    {
                                                        if (bCreatePath)
                                                        {
                                                            Directory.CreateDirectory(strDestDir);
                                                        }
                                                        File.Copy(strSrcFile, strDestFile, true);
                                                        File.SetAttributes(strDestFile, FileAttributes.Normal);
                                                    }
                                                    Log.LogDiag(String.Format("Wizard file '{0}' has been installed in sub dir {1}", strDestFileName, strSubDir));
                                                }
                                                catch (Exception err)
                                                {
                                                    Log.LogError(String.Format("Unable to install the wizard file {0} in the directory {1} - {2}", strDestFileName, strDestDir, err.Message));
                                                    bRes = false;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A template missing from ZipPath is an error for each
                                        // matching version and language, unlike a missing
                                        // destination, which is only a warning.
                                        Log.LogError(String.Format("The wizard file '{0}' doesn't exist in the directory '{1}'", strZipFileName, strZipPath));
                                        bRes = false;
                                    }
                                }
                            }

                            // The registry file runs once per wizard and version after all its
                            // languages, whether or not the copies succeeded.
                            if (wizInfo.m_strRegFileName != String.Empty)
                            {
                                if (ExecuteReg(wizInfo.m_strRegFileName, vsInfo.m_eVersion) == false)
                                {
                                    bRes = false;
                                }
                            }
                        }
                    }
                }
            }

            // Plumbing runs for every selected installed version, even one no wizard targeted, so
            // the connector and template refresh happen once per version after all copies.
            foreach (VSInfo vsInfo in m_vsInfo)
            {
                if ((eVsInstalled & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                {
                    if (InstallWizardsPlumbing(vsInfo.m_eVersion, bDebug, bNoRegistration) == false)
                    {
                        bRes = false;
                    }
                }
            }

            return bRes;
        }

        #endregion // Install

        #region Uninstall

        /// <summary>
        /// Mirrors InstallWizardsPlumbing: removes the connector, then runs the same devenv
        /// /installvstemplates command, now after the template files are gone.
        /// </summary>
        private Boolean UninstallWizardsPlumbing(VSVersion eVersion, Boolean bNoRegistration)
        {
            Boolean bRes = UninstallVSNetConnector(eVersion);

            if (!bNoRegistration)
            {
                int iExitCode = ExecuteDevEnv(eVersion, "/installvstemplates");
                if (iExitCode != 0)
                {
                    Log.LogError(eVersion.ToString() + ": Unable to unregister the old wizards");
                    bRes = false;
                }
                else
                {
                    Log.LogInfo(eVersion.ToString() + ": The old wizards have been unregistred");
                }
            }
            return bRes;
        }

        /// <summary>
        /// Walks the same wizard, version and language combinations as InstallWizards but also
        /// includes uninstall-only entries, deleting each expanded template file or folder from
        /// every resolved sub-folder. Destinations that GetWizardDestinationPath reports missing
        /// are skipped without a log line.
        /// </summary>
        public Boolean UninstallWizards(WizardInfo[] wizardInfos, Boolean bNoRegistration, VSVersionList eVSVersionList)
        {
            Boolean bRes = true;
            String strZipFileName, strZipPath, strDestFileName;
            VSVersionList eVsInstalled = BuildInstallVSList() & eVSVersionList;
            Boolean bCreatePath;

            if (eVsInstalled == 0)
            {
                Log.LogInfo("No Visual Studio selected on which to uninstall");
            }

            // Merge VS and Lang
            VSVersionList eVsUninstalled = 0;
            // eVsUninstalled collects the mask of each version where something was actually
            // deleted, so the plumbing step at the end runs only for those; a selected version
            // with nothing removed keeps its connector.
            foreach (WizardInfo wizInfo in wizardInfos)
            {
                foreach (VSInfo vsInfo in m_vsInfo)
                {
                    if ((wizInfo.m_eSupportedVersion & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask &&
                        (eVsInstalled & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                    {
                        foreach (LangInfo langInfo in m_langInfo)
                        {
                            if ((wizInfo.m_eLanguages & langInfo.m_eLangMask) == langInfo.m_eLangMask)
                            {
                                // Let's remove the new zip if it exists
                                strZipFileName = ReplaceZipTag(wizInfo.m_strZipFileName, vsInfo.m_eVersion, langInfo.m_eLang);
                                foreach (String strSubDir in wizInfo.m_arrSubDir)
                                {
                                    // A '+' or '!' entry returns true even for a missing folder,
                                    // which then ends in the not-found diagnostic below rather
                                    // than an error.
                                    if (GetWizardDestinationPath(vsInfo.m_eVersion, langInfo.m_eLang, wizInfo.m_eWizardType, strSubDir, out bCreatePath, out strZipPath) == true)
                                    {
                                        strDestFileName = Path.Combine(strZipPath, strZipFileName);
                                        try
                                        {
                                            if (File.Exists(strDestFileName))
                                            {
                                                File.Delete(strDestFileName);
                                                eVsUninstalled |= vsInfo.m_eVersionMask;
                                            }
                                            else if (Directory.Exists(strDestFileName))
                                            {
                                                // Folder templates are deleted recursively with all
                                                // their contents.
                                                Directory.Delete(strDestFileName, true);
                                                eVsUninstalled |= vsInfo.m_eVersionMask;
                                            }
                                            else
                                            {
                                                Log.LogDiag("Wizard '" + strZipFileName + "' not found.");
                                            }
                                        }
                                        catch (Exception err)
                                        {
                                            Log.LogError("Unable to delete the wizard file '" + strDestFileName + "' -" + err.Message);
                                            bRes = false;
                                        }
                                    }

                                }
                            }
                        }

                        // The unregister file runs for every matching version, even when nothing
                        // was found to delete and regardless of eVsUninstalled.
                        if (wizInfo.m_strUnregFileName != String.Empty)
                        {
                            if (ExecuteReg(wizInfo.m_strUnregFileName, vsInfo.m_eVersion) == false)
                            {
                                bRes = false;
                            }
                        }
                    }
                }
            }

            foreach (VSInfo vsInfo in m_vsInfo)
            {
                // The mask test needs every bit of the version's mask, which the |= above sets
                // whole.
                if ((eVsUninstalled & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                {
                    if (UninstallWizardsPlumbing(vsInfo.m_eVersion, bNoRegistration) == false)
                    {
                        bRes = false;
                    }
                }
            }

            return bRes;
        }

        #endregion // Uninstall

        #region Makefile

        /// <summary>
        /// Gives the source folder name for the makefile: tags are filled with an empty version and
        /// suffix and the language tag, and the extension is dropped, e.g.
        /// "Tpl$vsversion$$lang$$ver$.zip" with CSharp gives "TplCS".
        /// </summary>
        private String GetPureZipName(String strZipName, WizardLanguage eLang)
        {
            String strLang = GetLangTag(eLang);
            strZipName = ReplaceZipTag(strZipName, "", strLang, "");
            String strRetZipName = Path.GetFileNameWithoutExtension(strZipName);
            return strRetZipName;
        }

        /// <summary>
        /// Only a space triggers quoting; the whole string, including any $(...) macro, is wrapped
        /// in double quotes.
        /// </summary>
        private String QuoteStringIfSpace(String str)
        {
            if (str.IndexOf(' ') != -1)
            {
                str = "\"" + str + "\"";
            }

            return str;
        }

        /// <summary>
        /// Emits the generated makefile block: an ALL:: target listing every zip to build, then,
        /// per wizard and language tag, one rule whose targets are the zips, whose prerequisites
        /// are every non-.scc file of the source folder plus the project binary, and whose recipe
        /// zips the folder once per target. Uninstall-only wizards and language groups whose source
        /// folder is missing under strZipSrvDir produce no lines.
        /// </summary>
        private String GenerateMakefilePart(WizardInfo[] arrWizInfo)
        {
            String strRes;
            StringBuilder sbMakePart = new StringBuilder(4096);
            StringBuilder sbMakeTargets = new StringBuilder(4096 * 800);
            String strZipPath = ZipPath;
            String strZipSrvDir = Path.Combine(m_strBasePath, "Wizards\\VSInstallFiles\\Source");

            // The start marker gets its own CRLF plus the one AppendLine adds, while the end
            // marker at the bottom gets none, because UpdateMakeFile keeps the line ending that
            // followed the old end marker.
            sbMakePart.AppendLine("#STARTGENERATEDSECTION" + "\r\n");
            sbMakePart.AppendLine("# Generated at " + DateTime.Now.ToString());
            sbMakePart.AppendLine("");
            sbMakePart.AppendLine("ALL:: \\");

            // lstLang removes duplicate tags per wizard: CSharp and WebCSharp both give "CS", so
            // when a wizard lists both, only CSharp, coming first in m_langInfo, produces rules.
            List<String> lstLang = new List<String>(2);
            // lstZipDestFile and lstVsVersion are parallel lists: index i holds a zip name and the
            // version that produced it, and iVsPos walks both together below.
            List<String> lstZipDestFile = new List<String>();
            List<VSVersion> lstVsVersion = new List<VSVersion>();
            String[] arrSrvFile;
            int count;
            int iVsPos;
            foreach (WizardInfo wizInfo in arrWizInfo)
            {
                // For the uninstall only we don't delete the zip, by spec : makefile don't handle Uninstall
                if (wizInfo.m_bUninstallOnly == false)
                {
                    lstLang.Clear();
                    foreach (LangInfo langInfo in m_langInfo)
                    {
                        lstZipDestFile.Clear();
                        lstVsVersion.Clear();

                        // Language match ?
                        if ((wizInfo.m_eLanguages & langInfo.m_eLangMask) == langInfo.m_eLangMask)
                        {
                            String strLang = GetLangTag(langInfo.m_eLang);
                            if (strLang != null && lstLang.Contains(strLang) == false)
                            {
                                lstLang.Add(strLang);

                                foreach (VSInfo vsInfo in m_vsInfo)
                                {
                                    if ((wizInfo.m_eSupportedVersion & vsInfo.m_eVersionMask) == vsInfo.m_eVersionMask)
                                    {
                                        // Build the zip file name for this version
                                        String strZipDestFileName = ReplaceZipTag(wizInfo.m_strZipFileName, vsInfo.m_eVersion.ToString(), strLang, "$(ZipSuffix)");

                                        // Don't add same file twice in the make file
                                        if (strZipDestFileName != null && lstZipDestFile.Contains(strZipDestFileName) == false)
                                        {
                                            // If the name has no $vsversion$ tag, every version
                                            // yields the same name and only the first supported
                                            // version is kept, so a single zip is built for that
                                            // version.
                                            lstZipDestFile.Add(strZipDestFileName);
                                            lstVsVersion.Add(vsInfo.m_eVersion);
                                        }
                                    }

                                }

                                iVsPos = 0;
                                if (lstZipDestFile.Count != 0)
                                {
                                    String strSrcName;
                                    // A ZipSourceDirectory value has $lang$ filled and version and
                                    // suffix cleared but keeps any extension, unlike the
                                    // GetPureZipName fallback.
                                    if (String.IsNullOrEmpty(wizInfo.m_strZipSourceDirectory))
                                    {
                                        strSrcName = GetPureZipName(wizInfo.m_strZipFileName, langInfo.m_eLang);
                                    }
                                    else
                                    {
                                        strSrcName = ReplaceZipTag(wizInfo.m_strZipSourceDirectory, "", strLang, "");
                                    }

                                    String strZipFile = Path.Combine(strZipSrvDir, strSrcName);
                                    // A missing source folder drops this language's rules without
                                    // logging anything.
                                    if (Directory.Exists(strZipFile))
                                    {
                                        StringBuilder sbZipTargets = new StringBuilder();

                                        // List all zip files created
                                        foreach (String strZipDest in lstZipDestFile)
                                        {
                                            // count is the number of targets still to write
                                            // including this one, so the last target, where count
                                            // is 1, ends with ": \" to close the target list and
                                            // start the prerequisites; with three zips count goes
                                            // 3, 2, 1.
                                            count = lstZipDestFile.Count - iVsPos;
                                            sbMakePart.AppendLine("    " + QuoteStringIfSpace("$(ZipDst)\\" + strZipDest) + " \\");
                                            sbMakeTargets.Append(QuoteStringIfSpace("$(ZipDst)\\" + strZipDest));
                                            if (count != 1)
                                                sbMakeTargets.AppendLine(" \\");
                                            else
                                                sbMakeTargets.AppendLine(": \\");

                                            // Each recipe line zips the whole source folder into
                                            // one target, passing the version stored at the same
                                            // index as that zip name.
                                            sbZipTargets.AppendLine("    sdzip " + QuoteStringIfSpace("-z$(ZipDst)\\" + strZipDest) + " -q -r -f_VS????,_" + lstVsVersion[iVsPos] + " " +
                                                QuoteStringIfSpace("$(ZipSrc)\\" + strSrcName + "\\*.*"));
                                            iVsPos++;
                                        }

                                        // Files at any depth become prerequisites, so a change
                                        // anywhere in the template folder rebuilds its zips.
                                        String[] strFiles = Directory.GetFiles(strZipFile, "*.*", SearchOption.AllDirectories);

                                        // The next loop reduces count to the number of non-.scc
                                        // files, and the loop after it counts down so the last
                                        // prerequisite, at zero, is followed by the project
                                        // binary; e.g. a.cs, b.scc, c.vstemplate give 3 then 2,
                                        // then a.cs gives 1 and c.vstemplate gives 0 with the
                                        // binary line after it.
                                        count = strFiles.Length;

                                        foreach (String strFile in strFiles)
                                        {
                                            // Remove .scc file from dependency since they could be modified ...
                                            // We delete the .scc during the packaging!
                                            if (strFile.EndsWith(".scc", StringComparison.OrdinalIgnoreCase))
                                                --count;
                                        }

                                        // Include sources in main target
                                        foreach (String strFile in strFiles)
                                        {
                                            if (strFile.EndsWith(".scc", StringComparison.OrdinalIgnoreCase) == false)
                                            {
                                                --count;
                                                // Paths are made relative to strZipSrvDir and
                                                // rebased onto $(ZipSrc); the +1 skips the separator
                                                // after the root.
                                                String strInternalZipPath = strFile.Substring(strZipSrvDir.Length + 1);
                                                sbMakeTargets.Append("    " + QuoteStringIfSpace("$(ZipSrc)\\" + strInternalZipPath));
                                                if (count == 0)
                                                {
                                                    sbMakeTargets.AppendLine(" \\");
                                                    sbMakeTargets.AppendLine("    $(BinDir)\\$(CompleteProjName)$(ProjExt)");
                                                }
                                                else
                                                {
                                                    sbMakeTargets.AppendLine(" \\");
                                                }
                                            }
                                        }

                                        // The recipe lines follow the prerequisites so they become
                                        // the rule's commands, and the blank line after them ends
                                        // the rule.
                                        sbMakeTargets.Append(sbZipTargets);
                                        sbMakeTargets.AppendLine("");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            sbMakePart.AppendLine("\r\n");
            sbMakePart.Append(sbMakeTargets);
            sbMakePart.Append("\r\n" + "#ENDGENERATEDSECTION");
            strRes = sbMakePart.ToString();
            return strRes;
        }

        /// <summary>
        /// Regenerates the block and puts it in place of the text from the start marker through the
        /// end marker, keeping everything before and after. Returns true only after a successful
        /// write; a read failure, a missing marker or a write failure is logged and gives false,
        /// with the file left as it was.
        /// </summary>
        public Boolean UpdateMakeFile(String strFileName, WizardInfo[] arrWizInfo)
        {
            Boolean bRes = false;
            String strMakePart = GenerateMakefilePart(arrWizInfo);

            String strFile;

            try
            {
                strFile = File.ReadAllText(strFileName);
            }
            catch (Exception err)
            {
                Log.LogError("Error reading the file '" + strFileName + "' - " + err.Message);
                strFile = null;
            }

            if (strFile != null)
            {
                // Search to see where is our part in the makefile

                int iPosStart = strFile.IndexOf("#STARTGENERATEDSECTION" + "\r\n");
                // Markers are searched with a CRLF after them, so a file with LF-only line endings
                // reports them as missing.
                if (iPosStart == -1)
                {
                    Log.LogError("The file '" + strFileName + "' doesn't contains the '#STARTGENERATEDSECTION' tag");
                }
                else
                {
                    // The end marker is searched from the beginning of the file, not from after
                    // the start marker.
                    int iPosEnd = strFile.IndexOf("#ENDGENERATEDSECTION" + "\r\n");
                    if (iPosEnd == -1)
                    {
                        Log.LogError("The file '" + strFileName + "' doesn't contains the '#ENDGENERATEDSECTION' tag");
                    }
                    else
                    {
                        // Only the marker text is cut after iPosEnd, so the CRLF behind the old
                        // end marker now follows the new one; e.g.
                        // "A\r\n#STARTGENERATEDSECTION\r\nold\r\n#ENDGENERATEDSECTION\r\nB"
                        // becomes "A\r\n" + new block + "\r\nB".
                        strFile = strFile.Substring(0, iPosStart) + strMakePart +
                                    strFile.Substring(iPosEnd + ("#ENDGENERATEDSECTION".Length));
                        try
                        {
                            File.WriteAllText(strFileName, strFile);
                            bRes = true;
                        }
                        catch (Exception err)
                        {
                            Log.LogError("Error writing to the file '" + strFileName + "' - " + err.Message);
                        }
                    }
                }
            }
            return bRes;
        }

        #endregion // Makefile
    }
}
