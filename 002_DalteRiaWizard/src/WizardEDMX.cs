/*
 * Generates an EDMX model through a wizard dialog followed by a template run. LaunchWizardUI
 * stores in m_dictContext the intro text, a rowset selection config with its selection buffer,
 * generation type and popup hidden, the template descriptor and the language, and for new projects
 * also a root output file name. LaunchWizardGenerator wraps that dictionary in an
 * InfoContainerEDMX and parses a template file found under the tool's bin directory rather than
 * one taken from the context.
 */
using System.IO;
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
    /// Wizard used to generate an EDMX file from a source repository file
    /// </summary>
    public class WizardEDMX
        : WizardBase, IEditableWizard
    {
        #region WizardBase implementation

        /// <summary>
        /// Launch the wizard generator
        /// </summary>
        protected override void LaunchWizardGenerator()
        {
            InfoContainerEDMX infoContainer = new InfoContainerEDMX(m_dictContext);
            infoContainer.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoContainer.Language = Language;

            // The helper takes Language, TargetFrameworkVersion and ReplacingMode from the
            // container as arguments, so the two assignments above must come first.
            HelperContainerEDMX helperContainer = new HelperContainerEDMX(m_dte, m_project, infoContainer.Language,
                infoContainer.TargetFrameworkVersion, infoContainer.ReplacingMode);

            // No namespaces are imported here; references are System.Windows.Forms.dll by file
            // name and the EnvDTE assembly by its location.
            WizTemplateParser<InfoContainerEDMX, HelperContainerEDMX> parser =
                new WizTemplateParser<InfoContainerEDMX, HelperContainerEDMX>(
                    infoContainer,
                    helperContainer,
                    new string[] { },
                    new string[] { "System.Windows.Forms.dll", typeof(Project).Assembly.Location },
                    true);            

            string outputStr;
            // For a LanguageExt of "cs" and a bin directory B, this yields
            // B\Wizards\TemplateFiles\EDMX\cs\GenEDMXModel.templ.
            string templateFile = Path.Combine(infoContainer.Application.Tool.GetDir(DirType.Bin),
                    @"Wizards\TemplateFiles\EDMX\" + LanguageExt + @"\GenEDMXModel.templ"); 
            parser.GenerateTemplate(templateFile, out outputStr);
            if (!string.IsNullOrEmpty(outputStr))
                Logger.LogMessage(outputStr);
        }

        /// <summary>
        /// Launch the wizard ui
        /// </summary>
        protected override bool LaunchWizardUI()
        {
            bool dialogResult;

            // This template name is stored for the steps; the generator above parses its own fixed
            // file instead.
            InfoTemplate infoTemplate = new InfoTemplate(Language, "EntityFramework_rowsettree_edmx.tmpl");

            StepRowsetTreeSelectConfig rowsetSelectWOMenuConfig = new StepRowsetTreeSelectConfig();
            rowsetSelectWOMenuConfig.HideSelectionBuffer = true;
            rowsetSelectWOMenuConfig.HideGenerationType = true;
            rowsetSelectWOMenuConfig.HidePopup = true;

            m_dictContext.Add("StepIntroConfig", new StepIntroConfig(Translations.Intro_DescriptionEDMX, true));
            m_dictContext.Add("StepRowsetTreeSelectConfig", rowsetSelectWOMenuConfig);
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, infoTemplate);
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);

            // Only new-project runs store a root output file name; other run kinds reach the steps
            // without that entry, and no run kind is rejected here.
            if (m_runKind == Microsoft.VisualStudio.TemplateWizard.WizardRunKind.AsNewProject)
            {
                m_dictContext.Add(ContextDicEntryName.RootOutputFileNameEntry, GetAddNewItemFileName());
            }

            UserControl[] dynamicSqlWizardSteps = new UserControl[]
                {
                    new StepIntro(),
                    new StepDalteRiaConnect(),
                    new StepRowsetTreeSelect(),
                    new StepEDMXInfo(),
                    new StepReplacingMode()
                };

            // No try wraps the dialog here, so exceptions from the engine propagate to the caller;
            // only an OK result returns true.
            using (WizUIEngine wizEngine = new WizUIEngine(dynamicSqlWizardSteps, m_dictContext, m_project))
            {
                dialogResult = (wizEngine.ShowDialog() == DialogResult.OK);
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
            // Returns one context built from "Elvirio.EDMX" and "EDMX", reachable only through an
            // IEditableWizard reference.
            return new EditableWizardContext[]
            {
                new WizardEDMXContext(
                     "Elvirio.EDMX",
                     "EDMX"
                    )                                    
            };
        }

        #endregion
    }
}
