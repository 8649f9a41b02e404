/*
 * Drives a WCF code wizard in two phases that share the m_dictContext dictionary. LaunchWizardUI
 * fills the dictionary with step configurations and fixed settings, runs a five-step dialog and
 * returns whether the user pressed OK. LaunchWizardGenerator then builds an InfoContainerWCF from
 * that same dictionary, pairs it with DTE-based helpers and runs one fixed root template through
 * WizTemplateParser. Only the multi-project run kind is accepted, and any other kind throws before
 * the dictionary is touched.
 */
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard.Generator;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.UI.Steps;
using System;
using System.Windows.Forms;
using System.IO;


namespace DalteRia.Wizard
{
    public class WizardWCF : WizardBase, IEditableWizard
    {
        protected override void LaunchWizardGenerator()
        {
            // The container is built from m_dictContext, so it sees what the UI phase stored
            // there; framework version and language are then set on it explicitly.
            InfoContainerWCF infoCont = new InfoContainerWCF(m_dictContext);
            infoCont.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoCont.Language = base.Language;

            HelperContainerWCF helperCont = new HelperContainerWCF(m_dte, m_project, infoCont.Language, infoCont.TargetFrameworkVersion, infoCont.ReplacingMode);

            infoCont.Debug = true;
            string netDir = helperCont.DTEHelper.NetDirPublicDebug;

            string genOut;
            WizTemplateParser<InfoContainerWCF, HelperContainerWCF> tempParser;
            // The root template is fixed rather than picked by a step: the tools directory, then
            // Wizards\RootTemplates\Default_application_wcf_, then LanguageExt, then .tmpl, so a
            // LanguageExt of cs gives ...\Wizards\RootTemplates\Default_application_wcf_cs.tmpl.
            string templName = Path.Combine(infoCont.Application.Tool.GetDir(DirType.Tools), "Wizards\\RootTemplates\\Default_application_wcf_" + base.LanguageExt + ".tmpl");

            // The parser imports the Generator.Helper namespace and references the EnvDTE assembly
            // at the location it was loaded from at runtime.
            tempParser = new WizTemplateParser<InfoContainerWCF, HelperContainerWCF>(infoCont, helperCont, new string[] { "DalteRia.Wizard.Generator.Helper" }, new string[] { typeof(EnvDTE.Project).Assembly.Location }, true);
            tempParser.GenerateTemplate(templName, out genOut);

            // Parser output is logged only when it is non-empty.
            if (!String.IsNullOrEmpty(genOut))
            {
                Logger.LogMessage(genOut);
            }
        }

        protected override bool LaunchWizardUI()
        {
            bool dialogResult;


            InfoNTier infoNTier = null;
            StepRowsetTreeSelectConfig treeConfig = new StepRowsetTreeSelectConfig();
            // The translation text is normalised to LF before splitting, so sources with CRLF or
            // LF line ends both yield one entry per line.
            treeConfig.DefaultTranslation = Translations.WizardWPF_Controls.Replace("\r\n", "\n").Split('\n');
            // POCO and typed-instance generation are both forced on for this wizard; the InfoTI
            // stored below also turns on POCO adaptors.
            StepTypedInstanceInfoConfig tiInfo = new StepTypedInstanceInfoConfig { ForceGeneratePOCO = true, ForceGenerateTI = true };
            var controls = new UserControl[] { new StepIntro(), new StepDalteRiaConnect(), new StepRowsetTreeSelect(),
                new StepTypedInstanceInfo(), new StepPOCOInfo()};

            InfoTemplate templInfo;
            if (m_runKind == WizardRunKind.AsMultiProject)
            {
                templInfo = new InfoTemplate(Language, "application_");
                // A fixed three-tier setup: typed instances go in a separate assembly and both web
                // service protocols are enabled on the server.
                infoNTier = new InfoNTier { TwoTierTI = InfoNTier.TwoTierOptions.TypedInstancesInSeparateAssembly, InfoWebServiceProtocol = new InfoWebServiceProtocol() { UseBothOnServer = true }, NTier = InfoNTier.NTierType.ThreeTiers };
            }
            else
            {
                throw new NotSupportedException("WizardRunKind.AsMultiProject / WizardRunKind.AsNewItem");
            }

            m_dictContext.Add(StepIntroConfig.StepDicEntryName, new StepIntroConfig("Windows Communication Foundation"));
            m_dictContext.Add(StepRowsetTreeSelectConfig.StepDicEntryName, treeConfig);
            m_dictContext.Add(StepTypedInstanceInfoConfig.StepDicEntryName, tiInfo);
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, templInfo);
            m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, new InfoTI(null) { GeneratePOCOAdaptors = true });
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);
            // A second InfoWebServiceProtocol instance, separate from the one inside infoNTier but
            // with the same setting, is stored under its own key.
            m_dictContext.Add(ContextDicEntryName.WebServiceProtocolInfoEntry, new InfoWebServiceProtocol() { UseBothOnServer = true });
            m_dictContext.Add(ContextDicEntryName.NTierInfoEntry, infoNTier);

            try
            {
                using (WizUIEngine engine = new WizUIEngine(controls, m_dictContext, m_project))
                {
                    engine.ShowDialog();
                    // Only DialogResult.OK counts as success, and the engine is disposed once the
                    // dialog closes.
                    dialogResult = (engine.DialogResult == DialogResult.OK);
                }
            }
            catch (Exception e)
            {
                // Any exception while showing the dialog is logged by its message only and
                // reported as false, the same as a cancel.
                Logger.LogMessage(e.Message);
                dialogResult = false;
            }

            return dialogResult;
        }

        #region IEditableWizard Members

        EditableWizardContext[] IEditableWizard.GetCompilationContexts()
        {
            return new[]
        {
            new WizardWCFContext("Elvirio.WCF", "WCF")
        };
        }

        #endregion
    }
}
