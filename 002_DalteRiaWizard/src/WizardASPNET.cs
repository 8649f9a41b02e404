/*
 * Drives an ASP.NET code-generation wizard in two phases that share m_dictContext. LaunchWizardUI
 * fills that dictionary with step configurations, the template descriptor and the language, then
 * shows a step-by-step dialog. LaunchWizardGenerator wraps the same dictionary in an
 * InfoContainerASPNET, builds a helper container for the DTE project, and runs a template parser
 * whose output text is logged. The run kind picks both the template-name prefix and the step list,
 * and a run kind other than new item or new project is rejected.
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
    /// Wizard that generates an ASP.NET application or project from the repository tables the user
    /// selects; registered as an editable wizard under the "Elvirio.ASPNET" context.
    /// </summary>
    public class WizardASPNET
        : WizardBase, IEditableWizard
    {
        #region WizardBase implementation

        /// <summary>
        /// Launch the wizard generator
        /// </summary>
        protected override void LaunchWizardGenerator()
        {
            InfoContainerASPNET infoContainer = new InfoContainerASPNET(m_dictContext);
            // Language and framework version are set on the info container before the helper
            // container is built, because the helper takes them as constructor arguments; moving
            // these lines below would hand the helper whatever values the container held before.
            infoContainer.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoContainer.Language = Language;

            HelperContainerASPNET helperContainer = new HelperContainerASPNET(m_dte, m_project, infoContainer.Language,
                infoContainer.TargetFrameworkVersion, infoContainer.ReplacingMode);

            // Both web assemblies given to the parser are resolved in this directory; for a
            // directory D, Path.Combine gives D\DalteRia.Toolkit.Web.V1B.dll.
            string container = helperContainer.DTEHelper.NetDirPublicDebug;
            // The parser gets one helper namespace to import and three assembly references: the
            // EnvDTE assembly, located through the Project type, plus the two web assemblies.
            WizTemplateParser<InfoContainerASPNET, HelperContainerASPNET> parser =
                new WizTemplateParser<InfoContainerASPNET, HelperContainerASPNET>(
                    infoContainer,
                    helperContainer,
                    new string[] { "DalteRia.Wizard.Generator.Helper" },
                    new string[] {
                            typeof(Project).Assembly.Location,
                            System.IO.Path.Combine(container, "DalteRia.Toolkit.Web.V1B.dll"),
                            System.IO.Path.Combine(container, "DalteRia.Framework.Web.V2B.dll")
                        },
                    true);

            string outputStr;
            // The template path is taken from the container's TemplateInfo rather than built here,
            // unlike the EDMX and typed-instance wizards.
            parser.GenerateTemplate(infoContainer.TemplateInfo.TemplateFileFullPath, out outputStr);
            // Parser output is logged only when it has text; null or empty output is ignored.
            if (!string.IsNullOrEmpty(outputStr))
                Logger.LogMessage(outputStr);
        }

        /// <summary>
        /// Launch the asp.net wizard ui
        /// </summary>
        protected override bool LaunchWizardUI()
        {
            bool dialogResult;
            string languageExt = LanguageExt;

            // With a LanguageExt of "cs" the name passed here is "aspnet_cs.tmpl"; the run-kind
            // branch below then prefixes TemplateExtension.
            InfoTemplate infoTemplate = new InfoTemplate(Language, "aspnet_" + languageExt + ".tmpl");

            StepRowsetTreeSelectConfig rowsetSelectWOMenuConfig = new StepRowsetTreeSelectConfig();
            // The chkUseSB control is listed for hiding in the rowset selection step.
            rowsetSelectWOMenuConfig.ListOfControlToHide.Add("chkUseSB");

            UserControl[] dotnetWizardSteps;
            // New items get the "application_" prefix and nine steps, adding N-tier protocol, EDMX
            // and POCO steps; new projects get "rowsettree_" and six steps.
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

            // These entries are added only after the run kind has been accepted, so an unsupported
            // kind leaves the context untouched; they sit outside the try below, so a failure here
            // is not caught by it.
            m_dictContext.Add("StepIntroConfig", new StepIntroConfig("ASPNET"));
            m_dictContext.Add("StepTypedInstanceInfoConfig", new StepTypedInstanceInfoConfig());
            m_dictContext.Add("StepRowsetTreeSelectConfig", rowsetSelectWOMenuConfig);
            // The EDMX step is given a plain StepConfigBase under its own entry name rather than a
            // specialised config.
            m_dictContext.Add(StepEDMXInfoConfig.StepDicEntryName, new StepConfigBase());
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, infoTemplate);
            m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, new InfoTI(null));
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);

            try
            {
                using (WizUIEngine wizEngine = new WizUIEngine(dotnetWizardSteps, m_dictContext, m_project))
                {
                    // Only an OK result counts as acceptance; any other dialog result returns
                    // false, and the using block disposes the engine once the dialog closes.
                    dialogResult = (wizEngine.ShowDialog() == DialogResult.OK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the dialog is reduced to its message in
                // the log and treated like a cancel.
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
            // Explicit interface implementation, callable only through an IEditableWizard
            // reference; returns a single context built from "Elvirio.ASPNET" and "ASP.Net".
            return new EditableWizardContext[]
                {
                    new WizardASPNETContext(
                            "Elvirio.ASPNET",
                            "ASP.Net"
                        )
                };
        }

        #endregion
    }
}
