using System;
using System.Collections.Generic;
using System.IO;

using DalteRia.Toolkit.CodeGen;

using EnvDTE;

using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// DTE-specific helper: the project the templates write into, its folder, and the install
    /// folders of the .NET assemblies the generated code references.
    /// </summary>
    public class HelperDTE : ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private TemplateParserBase m_templateParser;
        private DTE m_dte;
        private Project m_project;
        private Language m_eLanguage;
        private TargetFrameworkVersion m_eVersion;
        private ReplacingMode m_eReplacingMode;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor; dte and project are null when the templates are only edited.
        /// </summary>
        public HelperDTE(DTE dte, Project project, Language eLanguage, TargetFrameworkVersion eVersion, ReplacingMode eReplacingMode)
        {
            m_dte = dte;
            m_project = project;
            m_eLanguage = eLanguage;
            m_eVersion = eVersion;
            m_eReplacingMode = eReplacingMode;
        }

        // Protected constructor for internal use
        protected HelperDTE(HelperDTE source)
            : this(source.m_dte, source.m_project, source.m_eLanguage, source.m_eVersion, source.m_eReplacingMode)
        {
            // The copy shares the same parser instance as the source.
            TemplateParser = source.TemplateParser;
        }

        // *** ICloneable members ***
        public virtual object Clone()
        {
            return new HelperDTE(this);
        }

        // *** Public Properties ***
        public TemplateParserBase TemplateParser
        {
            get { return m_templateParser; }
            set { m_templateParser = value; }
        }

        public object Dte
        {
            get { return m_dte; }
        }

        /// <summary>
        /// The project generated files go to; ChangeProject switches it.
        /// </summary>
        public Project Project
        {
            get { return m_project; }
        }

        public string ProjectPath
        {
            get { return GetProjectPath(m_project); }
        }

        public ReplacingMode ReplacingMode
        {
            get { return m_eReplacingMode; }
        }

        /// <summary>
        /// The public debug assemblies for the target framework, e.g.
        /// &lt;install dir&gt;\bin\sdnet\v40\public\debug.
        /// </summary>
        public string NetDirPublicDebug
        {
            get { return Path.Combine(GetNetDir(), (m_eVersion >= TargetFrameworkVersion.V40 ? "v40" : "v20") + "\\public\\debug"); }
        }

        /// <summary>
        /// The business objects project of a three-tier solution: the project's name followed by
        /// ".BusinessObjects".
        /// </summary>
        public string DefaultBusinessObjectsProjectName
        {
            get { return m_project == null ? null : m_project.Name + ".BusinessObjects"; }
        }

        // *** Public functions ***
        public void AddFileToProject(string strFileName)
        {
            if (m_project != null)
            {
                m_project.ProjectItems.AddFromFile(strFileName);
            }
        }

        /// <summary>
        /// Makes the named project of the solution the current one; false when there is none.
        /// </summary>
        public bool ChangeProject(string strProjectName)
        {
            Project project = GetProject(strProjectName);
            if (project != null)
            {
                m_project = project;
            }
            return project != null;
        }

        /// <summary>
        /// The project of the solution with that name, ignoring case, or null.
        /// </summary>
        public Project GetProject(string strProjectName)
        {
            Project projectFound = null;
            if (m_dte != null)
            {
                foreach (Project project in m_dte.Solution.Projects)
                {
                    if (string.Compare(project.Name, strProjectName, true) == 0)
                    {
                        projectFound = project;
                        break;
                    }
                }
            }
            return projectFound;
        }

        // *** Static functions ***
        /// <summary>
        /// The first item of that name at any depth in the project, ignoring case, or null.
        /// </summary>
        public static ProjectItem FindProjectItem(Project project, string strItemName)
        {
            return DteUtility.FindProjectItem(project, strItemName, true);
        }

        /// <summary>
        /// The names of the items under an item (a folder), depth first.
        /// </summary>
        public static IEnumerable<string> GetItemList(ProjectItem projectItem)
        {
            foreach (ProjectItem item in projectItem.ProjectItems)
            {
                yield return item.Name;
                if (item.ProjectItems != null)
                {
                    foreach (string strName in GetItemList(item))
                    {
                        yield return strName;
                    }
                }
            }
        }

        /// <summary>
        /// From the project file: ".csproj" is C#, ".vbproj" Visual Basic.
        /// </summary>
        public static Language GetLanguageFromProject(Project project)
        {
            string strExt = Path.GetExtension(project.FullName);
            if (string.Compare(strExt, ".csproj", true) == 0)
                return Language.CSharp;
            if (string.Compare(strExt, ".vbproj", true) == 0)
                return Language.VBasic;
            return Language.None;
        }

        /// <summary>
        /// The .NET folder of the install directory: &lt;install dir&gt;\bin\sdnet.
        /// </summary>
        public static string GetNetDir()
        {
            return Path.Combine(DalteRia.Toolkit.Util.GetRepInstallDir(), "bin\\sdnet");
        }

        /// <summary>
        /// The folder of the project file; null without a project.
        /// </summary>
        public static string GetProjectPath(Project project)
        {
            return project == null ? null : Path.GetDirectoryName(project.FullName);
        }
    }
}
