/*
 * Drives a Windows Forms code wizard in two phases that share the m_dictContext dictionary.
 * LaunchWizardUI picks the template prefix by run kind, stores step configurations and settings,
 * and shows a ten-step dialog. For a new item it instead reloads n-tier settings with
 * InfoNTier.LoadFromFile from the project path and hides the tier step. LaunchWizardGenerator
 * builds an InfoContainerWF from the dictionary, writes its n-tier and EDMX settings to the
 * project path, then parses the chosen template with a WF code generator hook.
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
using System.IO;
using System.Windows.Forms;


namespace DalteRia.Wizard
{
    public class WizardWF : WizardBase, IEditableWizard
    {
        protected override void LaunchWizardGenerator()
        {
            InfoContainerWF infoCont = new InfoContainerWF(m_dictContext);
            infoCont.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoCont.Language = base.Language;

            HelperContainerWF helperCont = new HelperContainerWF(m_dte, m_project, infoCont.Language, infoCont.TargetFrameworkVersion, infoCont.ReplacingMode);
            string projPath = helperCont.DTEHelper.ProjectPath;

            // The n-tier and EDMX settings are written before the template runs, so they reach
            // disk even when generation later fails.
            infoCont.NTierInfo.SaveToFile(projPath);
 
            infoCont.EDMXInfo.SaveToFile(projPath);
            
            infoCont.Debug = true;
            string netDir = helperCont.DTEHelper.NetDirPublicDebug;

            string genOut;
            

            // Besides the helper namespace and EnvDTE, the parser references System.Windows.Forms
            // and three libraries taken from the public debug directory netDir.
            WizTemplateParser<InfoContainerWF, HelperContainerWF> tempParser = new WizTemplateParser<InfoContainerWF, HelperContainerWF>(infoCont, helperCont, new string[] { "DalteRia.Wizard.Generator.Helper" }, new string[] { "System.Windows.Forms.dll", typeof(EnvDTE.Project).Assembly.Location, Path.Combine(netDir, "DalteRia.Toolkit.WF.V1.dll"), Path.Combine(netDir, "DalteRia.Framework.Thick.V1.dll"), Path.Combine(netDir, "DalteRia.Framework.WF.V1.dll") }, true);
            // The template comes from the TemplateInfo chosen in the UI phase, and the anonymous
            // object hands the template a WFGenerator delegate backed by GenerateWFCodeHandler.
            tempParser.GenerateTemplate(infoCont.TemplateInfo.TemplateFileFullPath, out genOut, new { WFGenerator = new Func<TemplateParser<InfoContainerWF, HelperContainerWF>, WFCodeGenerator, WFCodeGenerator>(GenerateWFCodeHandler) });
            if (!String.IsNullOrEmpty(genOut))
            {
                Logger.LogMessage(genOut);
            }
        }

        /// <summary>
        /// Ignores the generator passed in and returns the one held by the parser's WF helper, so
        /// templates get the helper's instance.
        /// </summary>
        private static WFCodeGenerator GenerateWFCodeHandler(TemplateParser<InfoContainerWF, HelperContainerWF> tempParser, WFCodeGenerator wfCodeGenOld)
        {
            return tempParser.Helpers.WFHelper.WFGenerator;
        }

        protected override bool LaunchWizardUI()
        {
            bool dialogResult;

            string LanguageExt = base.LanguageExt;
            InfoNTier infoNTier = null;

            // The branches below prefix TemplateExtension with application_ for multi-project runs
            // or rowsettree_ for new items.
            InfoTemplate templInfo = new InfoTemplate(Language, "wf_" + LanguageExt + ".tmpl");
            StepRowsetTreeSelectConfig treeConfig = new StepRowsetTreeSelectConfig();
            treeConfig.DefaultTranslation = Translations.WizardWF_Controls.Replace("\r\n", "\n").Split('\n');
            StepTypedInstanceInfoConfig tiInfo = new StepTypedInstanceInfoConfig();
            // twoTierOptions becomes the config of the n-tier protocol step, and its StepVisible
            // flag is cleared for new items.
            StepConfigBase twoTierOptions = new StepConfigBase();
            StepConfigBase protocolOptions = new StepConfigBase();
            var controls = new UserControl[] { new StepIntro(), new StepDalteRiaConnect(), new StepRowsetTreeSelect(),
                new StepEditorThickUIOptions(), new StepNTiersProtocol(), new StepEDMXInfo(), new StepTypedInstanceInfo(),
                new StepPOCOInfo(), new StepChooseTemplate(), new StepReplacingMode()};

            if (m_runKind == WizardRunKind.AsMultiProject)
            {
                templInfo.TemplateExtension = "application_" + templInfo.TemplateExtension;
            }
            else if (m_runKind == WizardRunKind.AsNewItem)
            {
                templInfo.TemplateExtension = "rowsettree_" + templInfo.TemplateExtension;

                // Adding an item to an existing project does not force typed-instance generation
                // and hides the tier step; the n-tier settings come from the file loaded next.
                tiInfo.ForceGenerateTI = false;
                twoTierOptions.StepVisible = false;
                protocolOptions.StepVisible = false;

                infoNTier = InfoNTier.LoadFromFile<InfoNTier>(HelperDTE.GetProjectPath(m_project));
            }
            else
            {
                // New-project runs are rejected before anything is added to the dictionary.
                throw new NotSupportedException("WizardRunKind.AsNewProject");
            }

            m_dictContext.Add(StepIntroConfig.StepDicEntryName, new StepIntroConfig("windows forms"));
            m_dictContext.Add(StepRowsetTreeSelectConfig.StepDicEntryName, treeConfig);
            m_dictContext.Add(StepNTiersProtocolConfig.StepDicEntryName, twoTierOptions);
            // The EDMX step gets a fresh StepConfigBase with nothing changed.
            m_dictContext.Add(StepEDMXInfoConfig.StepDicEntryName, new StepConfigBase());

            m_dictContext.Add(StepTypedInstanceInfoConfig.StepDicEntryName, tiInfo);
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, templInfo);
            m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, new InfoTI(null));
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);
            // The n-tier entry is added only when a file was loaded, so multi-project runs leave
            // it absent.
            if (infoNTier != null)
            {
                m_dictContext.Add(ContextDicEntryName.NTierInfoEntry, infoNTier);
            }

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
            catch (System.Exception e)
            {
                // Exceptions are logged by their message only and reported as false, like a
                // cancel.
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
            new WizardWFContext("Elvirio.WF", "WindowsForms")
        };
        }

        #endregion
    }
}
