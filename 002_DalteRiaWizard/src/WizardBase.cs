using System;
using System.Collections.Generic;
using System.Xml;
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard
{
    /// <summary>
    /// The wizard Visual Studio calls for a template: RunStarted shows the wizard's steps
    /// (LaunchWizardUI) and ends the run when they are cancelled; RunFinished generates the code
    /// from the answers (LaunchWizardGenerator).
    /// </summary>
    public abstract class WizardBase : IWizard
    {
        protected ContextDictionary m_dictContext;
        protected DTE m_dte;
        protected Project m_project;
        protected WizardRunKind m_runKind;
        protected Dictionary<string, string> m_replacementsDictionary;
        private object[] m_arrCustomParams;
        private Language m_eLanguage = Language.None;

        /// <summary>
        /// Shows the wizard's steps; false when the user cancels.
        /// </summary>
        protected abstract bool LaunchWizardUI();

        /// <summary>
        /// Generates the files from the answers kept in m_dictContext.
        /// </summary>
        protected abstract void LaunchWizardGenerator();

        /// <summary>
        /// The language of the template being run, read from the ProjectType of the .vstemplate
        /// file, which Visual Studio passes as the first custom parameter: "CSharp" or
        /// "VisualBasic".
        /// </summary>
        protected Language Language
        {
            get
            {
                if (m_eLanguage == Language.None)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load((string)m_arrCustomParams[0]);
                    XmlNode nodeType = xmlDoc.SelectSingleNode("//*[local-name()='ProjectType']");
                    string strType = nodeType == null ? "" : nodeType.InnerText.Trim();
                    if (string.Compare(strType, "CSharp", true) == 0)
                        m_eLanguage = Language.CSharp;
                    else if (string.Compare(strType, "VisualBasic", true) == 0)
                        m_eLanguage = Language.VBasic;
                }
                return m_eLanguage;
            }
        }

        /// <summary>
        /// "cs" or "vb".
        /// </summary>
        protected string LanguageExt
        {
            get { return Utility.GetLanguageExtension(Language); }
        }

        /// <summary>
        /// The framework the project targets, from the $targetframeworkversion$ replacement: the
        /// highest known version not above it, e.g. "4.7.2" gives V45; Unknown when absent.
        /// </summary>
        protected TargetFrameworkVersion GetTargetFrameworkVersion()
        {
            TargetFrameworkVersion eResult = TargetFrameworkVersion.Unknown;
            string strVersion;
            System.Version version;

            if (m_replacementsDictionary.TryGetValue("$targetframeworkversion$", out strVersion) && System.Version.TryParse(strVersion, out version))
            {
                int nVersion = (version.Major << 16) | version.Minor;
                foreach (TargetFrameworkVersion eVersion in Enum.GetValues(typeof(TargetFrameworkVersion)))
                {
                    if ((int)eVersion <= nVersion && eVersion > eResult)
                    {
                        eResult = eVersion;
                    }
                }
            }
            return eResult;
        }

        /// <summary>
        /// The file name typed in the Add New Item dialog ($rootname$), or null.
        /// </summary>
        protected string GetAddNewItemFileName()
        {
            string strFileName;
            m_replacementsDictionary.TryGetValue("$rootname$", out strFileName);
            return strFileName;
        }

        #region IWizard

        public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            m_dte = automationObject as DTE;
            m_replacementsDictionary = replacementsDictionary;
            m_runKind = runKind;
            m_arrCustomParams = customParams;
            m_dictContext = new ContextDictionary();

            // An item is added to the project selected in the solution, which the steps read.
            if (runKind == WizardRunKind.AsNewItem && m_dte != null)
            {
                Array arrProjects = m_dte.ActiveSolutionProjects as Array;
                if (arrProjects != null && arrProjects.Length > 0)
                {
                    m_project = arrProjects.GetValue(0) as Project;
                }
            }

            // The answers saved by the dialog (Ctrl+Shift+Finish, ContextDictionary.SaveToFile)
            // may stand for the person: the custom parameter WizardData names the .wdx file, and
            // the steps are not shown.
            string strWizardData;
            if (replacementsDictionary.TryGetValue("WizardData", out strWizardData))
            {
                m_dictContext = ContextDictionary.LoadFromFile(strWizardData);
                if (m_dictContext == null)
                {
                    throw new WizardCancelledException("Unable to read the wizard data " + strWizardData, null);
                }
            }
            else if (!LaunchWizardUI())
            {
                throw new WizardCancelledException("The wizard was cancelled", null);
            }
        }

        public void ProjectFinishedGenerating(Project project)
        {
            m_project = project;
        }

        public void ProjectItemFinishedGenerating(ProjectItem projectItem)
        {
            m_project = projectItem.ContainingProject;
        }

        public bool ShouldAddProjectItem(string filePath)
        {
            return true;
        }

        public void BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        public void RunFinished()
        {
            LaunchWizardGenerator();
        }

        #endregion
    }
}
