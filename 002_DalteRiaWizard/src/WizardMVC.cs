/*
 * Runs an MVC code-generation wizard. LaunchWizardUI chooses a template name and step list from
 * the run kind, records them with step configurations in m_dictContext and shows the dialog.
 * LaunchWizardGenerator rebuilds an InfoContainerMVC from that dictionary and adds the framework
 * version and an MVC version read from the vstemplate replacements. It then feeds a template
 * parser that references the MVC assemblies found in the helper's public debug directory. A
 * missing or unrecognised MVCVersion parameter stops generation with an exception before any
 * helper or parser is built.
 */
using System;
using System.Windows.Forms;
using EnvDTE;
using DalteRia.Wizard.Generator;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.UI.Steps;

namespace DalteRia.Wizard
{
    /// <summary>
    /// Implementation of the MVC project wizard
    /// </summary>
    public class WizardMVC
        : WizardBase, IEditableWizard
    {
        #region Protected methods

        /// <summary>
        /// Gets the MVC version from the MVCVersion custom parameter of the vstemplate
        /// </summary>
        protected virtual MVCVersion GetMVCVersion()
        {
            string mvcVersion;
            // The replacements dictionary must carry an MVCVersion entry; without it no version
            // can be chosen and generation fails here.
            if (!m_replacementsDictionary.TryGetValue("MVCVersion", out mvcVersion))
                throw new Exception("The MVCVersion custom parameter in the vstemplate is missing!");
            // Enum.IsDefined with a string matches constant names exactly, case included, so a
            // numeric string such as "4" is rejected even though Enum.Parse would accept it; once
            // this check passes, the Parse below cannot fail.
            if (!Enum.IsDefined(typeof(MVCVersion), mvcVersion))
                throw new Exception("The MVCVersion custom parameter is invalid. Checks the MVCVersion enum value in the InfoContainerMVC class!");
            return (MVCVersion)Enum.Parse(typeof(MVCVersion), mvcVersion);
        }

        #endregion //Protected methods

        #region WizardBase implementation

        /// <summary>
        /// Launch the wizard generator
        /// </summary>
        protected override void LaunchWizardGenerator()
        {
            InfoContainerMVC infoContainer = new InfoContainerMVC(m_dictContext);
            infoContainer.TargetFrameworkVersion = GetTargetFrameworkVersion();
            // GetMVCVersion is virtual, so a derived wizard can supply the version another way;
            // its exception is thrown before the helper container exists.
            infoContainer.MVCVersion = GetMVCVersion();
            infoContainer.Language = Language;

            // Built after the container's properties are set, because Language,
            // TargetFrameworkVersion and ReplacingMode are passed in as constructor arguments.
            HelperContainerMVC helperContainer = new HelperContainerMVC(m_dte, m_project, infoContainer.Language,
                infoContainer.TargetFrameworkVersion, infoContainer.ReplacingMode);

            string container = helperContainer.DTEHelper.NetDirPublicDebug;
            // The parser imports one helper namespace and references the EnvDTE assembly by
            // location plus the two MVC4 assemblies joined to the public debug directory.
            WizTemplateParser<InfoContainerMVC, HelperContainerMVC> parser =
                new WizTemplateParser<InfoContainerMVC, HelperContainerMVC>(
                    infoContainer,
                    helperContainer,
                    new string[] { "DalteRia.Wizard.Generator.Helper" },
                    new string[] {
                        typeof(Project).Assembly.Location,
                        System.IO.Path.Combine(container, "DalteRia.Toolkit.MVC4.dll"),
                        System.IO.Path.Combine(container, "DalteRia.Framework.Web.MVC4.dll")
                    },
                    true);

            string outputStr;
            parser.GenerateTemplate(infoContainer.TemplateInfo.TemplateFileFullPath, out outputStr);
            // Output is logged only when non-empty.
            if (!string.IsNullOrEmpty(outputStr))
                Logger.LogMessage(outputStr);
        }

        /// <summary>
        /// Launch the mvc4 wizard ui
        /// </summary>
        protected override bool LaunchWizardUI()
        {
            bool dialogResult;
            string languageExt = LanguageExt;

            // For a LanguageExt of "vb" the name is "mvc_vb.tmpl"; the branch below then prefixes
            // TemplateExtension with "application_" or "rowsettree_".
            InfoTemplate infoTemplate = new InfoTemplate(Language, "mvc_" + languageExt + ".tmpl");

            StepRowsetTreeSelectConfig rowsetSelectWOMenuConfig = new StepRowsetTreeSelectConfig();
            rowsetSelectWOMenuConfig.ListOfControlToHide.Add("chkUseSB");

            UserControl[] dotnetWizardSteps;
            // New-item runs get nine steps, including N-tier protocol, EDMX and POCO steps;
            // new-project runs get six; other run kinds throw before the context is touched.
            if (m_runKind == Microsoft.VisualStudio.TemplateWizard.WizardRunKind.AsNewItem)
            {
                infoTemplate.TemplateExtension = "application_" + infoTemplate.TemplateExtension;
                dotnetWizardSteps = new UserControl[]
                    {
                        new StepIntro(),
                        new StepDalteRiaConnect(),
                        new StepRowsetTreeSelect(),
                        new StepNTiersProtocol(),
                        new StepEDMXInfo(),
                        new StepTypedInstanceInfo(),
                        new StepPOCOInfo(),
                        new StepChooseTemplate(),
                        new StepReplacingMode()
                    };
            }
            else if (m_runKind == Microsoft.VisualStudio.TemplateWizard.WizardRunKind.AsNewProject)
            {
                infoTemplate.TemplateExtension = "rowsettree_" + infoTemplate.TemplateExtension;
                dotnetWizardSteps = new UserControl[]
                    {
                        new StepIntro(),
                        new StepDalteRiaConnect(),
                        new StepRowsetTreeSelect(),
                        new StepTypedInstanceInfo(),
                        new StepChooseTemplate(),
                        new StepReplacingMode()
                    };
            }
            else
                throw new NotSupportedException("WizardRunKind.AsMultiProject");

            // These entries feed the steps and later InfoContainerMVC; they sit outside the try,
            // so a failure here is not logged by it.
            m_dictContext.Add("StepIntroConfig", new StepIntroConfig("MVC"));
            m_dictContext.Add("StepTypedInstanceInfoConfig", new StepTypedInstanceInfoConfig());
            m_dictContext.Add("StepRowsetTreeSelectConfig", rowsetSelectWOMenuConfig);
            // The EDMX step is given a plain StepConfigBase under its own entry name.
            m_dictContext.Add(StepEDMXInfoConfig.StepDicEntryName, new StepConfigBase());
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, infoTemplate);
            m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, new InfoTI(null));
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);

            try
            {
                using (WizUIEngine wizEngine = new WizUIEngine(dotnetWizardSteps, m_dictContext, m_project))
                {
                    // The dialog counts as accepted only on OK; the engine is disposed when the
                    // using block ends.
                    dialogResult = (wizEngine.ShowDialog() == DialogResult.OK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the engine is logged by its message only and reported as a
                // cancelled dialog.
                Logger.LogMessage(ex.Message);
                dialogResult = false;
            }
            return dialogResult;
        }

        #endregion

        #region IEditableWizard implementaiton

        /// <summary>
        /// <see cref="IEditableWizard.GetCompilationContexts"/>
        /// </summary>
        EditableWizardContext[] IEditableWizard.GetCompilationContexts()
        {
            // Single context built from "Elvirio.MVC" and "MVC", reachable only through an
            // IEditableWizard reference.
            return new EditableWizardContext[]
                {
                    new WizardMVCContext(
                            "Elvirio.MVC",
                            "MVC"
                        )
                };
        }

        #endregion
    }
}
