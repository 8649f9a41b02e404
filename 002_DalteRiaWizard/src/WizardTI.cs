/*
 * Generates typed instance classes in two phases. LaunchWizardUI shows a five-step dialog whose
 * selection step is StepTypedInstanceSelect and stores only the typed-instance config, intro and
 * language in m_dictContext. LaunchWizardGenerator wraps that dictionary in an InfoContainerTI,
 * fixes the replacing mode, and runs a template located under the tool's bin directory. The dialog
 * has no replacing-mode step, which matches the mode being set in code.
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
    /// Wizard used to generate specific instance classes from database table
    /// </summary>
    public class WizardTI
        : WizardBase, IEditableWizard
    {
        #region WizardBase implementation

        /// <summary>
        /// Launch the wizard generator
        /// </summary>
        protected override void LaunchWizardGenerator()
        {
            InfoContainerTI infoContainer = new InfoContainerTI(m_dictContext);
            // Always replace files.
            infoContainer.ReplacingMode = ReplacingMode.ReplaceWithoutPrompt;
            infoContainer.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoContainer.Language = Language;

            // Built after ReplacingMode is forced, so that the helper receives
            // ReplaceWithoutPrompt rather than a value from the context.
            HelperContainerTI helperContainer = new HelperContainerTI(m_dte, m_project, infoContainer.Language,
                infoContainer.TargetFrameworkVersion, infoContainer.ReplacingMode);

            // No namespaces are imported; references are System.Windows.Forms.dll by file name and
            // the EnvDTE assembly by location.
            WizTemplateParser<InfoContainerTI, HelperContainerTI> parser =
                new WizTemplateParser<InfoContainerTI, HelperContainerTI>(
                    infoContainer,
                    helperContainer,
                    new string[] { },
                    new string[] { "System.Windows.Forms.dll", typeof(Project).Assembly.Location },
                    true);

            string outputStr;
            // For a LanguageExt of "cs" and a bin directory B, this resolves to
            // B\Wizards\TemplateFiles\TI\cs\GenTypedInstances.templ; no template entry is read
            // from the context.
            string templateFile = Path.Combine(infoContainer.Application.Tool.GetDir(DirType.Bin),
                    @"Wizards\TemplateFiles\TI\" + LanguageExt + @"\GenTypedInstances.templ");
            parser.GenerateTemplate(templateFile, out outputStr);
            // Parser output is logged only when it has text.
            if (!string.IsNullOrEmpty(outputStr))
                Logger.LogMessage(outputStr);
        }

        /// <summary>
        /// Launch the wizard ui
        /// </summary>
        protected override bool LaunchWizardUI()
        {
            bool dialogResult;

            // The typed-instance and POCO steps keep the rowset trees and rowsets chosen in the
            // selection step, in item mode as in project mode.
            StepTypedInstanceInfoConfig typeInstanceInfoConfig = new StepTypedInstanceInfoConfig();
            typeInstanceInfoConfig.ForceListOfItems = true;
            m_dictContext.Add("StepTypedInstanceInfoConfig", typeInstanceInfoConfig);

            // No template or rowset-selection entries are added, unlike the other wizards, and the
            // generator uses a fixed template path.
            m_dictContext.Add("StepIntroConfig", new StepIntroConfig(Translations.Intro_DescriptionTI, true));
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);

            UserControl[] dynamicSqlWizardSteps = new UserControl[]
                {
                    new StepIntro(),
                    new StepDalteRiaConnect(),
                    new StepTypedInstanceSelect(),
                    new StepTypedInstanceInfo(),
                    new StepPOCOInfo()
                };

            // No try surrounds the engine, so exceptions propagate; only an OK result returns
            // true.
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
            // Single context built from "Elvirio.TI" and "Typed Instances", reachable only through
            // an IEditableWizard reference.
            return new EditableWizardContext[]
                {
                    new WizardTIContext(
                            "Elvirio.TI",
                            "Typed Instances"
                        )
                };
        }

        #endregion
    }
}
