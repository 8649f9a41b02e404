/*
 * Drives a WPF code wizard in two phases over m_dictContext. LaunchWizardUI stores step
 * configurations and settings in the dictionary and runs a ten-step dialog. LaunchWizardGenerator
 * builds an InfoContainerWPF from that dictionary, saves its n-tier settings to the project path
 * and parses the template chosen in the UI phase. It also tells the generator whether the project
 * is hosted in a browser, which it reads from a project property. For a new item, a ThreeTiersEF
 * key in the replacements dictionary forces that n-tier mode.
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

namespace DalteRia.Wizard
{
    public class WizardWPF : WizardBase, IEditableWizard
    {
        /// <summary>
        /// True only when there is a project whose WPFProjectExtender.HostInBrowser property can be
        /// fetched and holds a true value. A lookup that throws, as for a missing property, is
        /// caught and counts as false.
        /// </summary>
        private bool IsBrowserApplication
        {
            get
            {
                bool ret = false;

                if (m_project != null)
                {
                    Property prop;
                    try
                    {
                        prop = m_project.Properties.Item("WPFProjectExtender.HostInBrowser");
                    }
                    catch
                    {
                        prop = null;
                    }
                    if (prop != null)
                    {
                        // The value is compared with bool.TrueString ignoring case, so "true" and
                        // "TRUE" both match and any other text gives false.
                        ret = bool.TrueString.Equals(prop.Value.ToString(), StringComparison.OrdinalIgnoreCase);
                    }
                }

                return ret;
            }
        }

        protected override void LaunchWizardGenerator()
        {
            InfoContainerWPF infoCont = new InfoContainerWPF(m_dictContext);
            infoCont.TargetFrameworkVersion = GetTargetFrameworkVersion();
            infoCont.Language = base.Language;
            // The property is read once here and reaches templates through the info container.
            infoCont.IsBrowserApplication = IsBrowserApplication;
            HelperContainerWPF helperCont = new HelperContainerWPF(m_dte, m_project, infoCont.Language, infoCont.TargetFrameworkVersion, infoCont.ReplacingMode);

            // Only the n-tier settings are saved, before generation; unlike the Windows Forms
            // wizard, no EDMX file is written.
            infoCont.NTierInfo.SaveToFile(helperCont.DTEHelper.ProjectPath);
            
            infoCont.Debug = true;
            string netDir = helperCont.DTEHelper.NetDirPublicDebug;

            string genOut;
            WizTemplateParser<InfoContainerWPF, HelperContainerWPF> tempParser;
            // The parser imports the helper namespace and references only the EnvDTE assembly.
            tempParser = new WizTemplateParser<InfoContainerWPF, HelperContainerWPF>(infoCont, helperCont, new string[] { "DalteRia.Wizard.Generator.Helper" }, new string[] { typeof(EnvDTE.Project).Assembly.Location }, true);
            tempParser.GenerateTemplate(infoCont.TemplateInfo.TemplateFileFullPath, out genOut);
            if (!String.IsNullOrEmpty(genOut))
            {
                Logger.LogMessage(genOut);
            }
        }

        protected override bool LaunchWizardUI()
        {
            bool dialogResult;

            string LanguageExt = base.LanguageExt;
            // The branches below prefix TemplateExtension with application_ for multi-project runs
            // or rowsettree_ for new items.
            InfoTemplate templInfo = new InfoTemplate(Language, "wpf_" + LanguageExt + ".tmpl");
            InfoNTier infoNTier = null;

            StepRowsetTreeSelectConfig treeConfig = new StepRowsetTreeSelectConfig();
            treeConfig.DefaultTranslation = Translations.WizardWPF_Controls.Replace("\r\n", "\n").Split('\n');
            StepTypedInstanceInfoConfig tiInfo = new StepTypedInstanceInfoConfig();
            // twoTierOptions becomes the config of the n-tier protocol step, and StepVisible is
            // cleared on it for new items.
            StepConfigBase twoTierOptions = new StepConfigBase();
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

                tiInfo.ForceGenerateTI = false;
                twoTierOptions.StepVisible = false;

                // The loaded settings may be null; the ThreeTiersEF branch creates a fresh
                // InfoNTier in that case so the mode can still be set.
                infoNTier = InfoNTier.LoadFromFile<InfoNTier>(HelperDTE.GetProjectPath(m_project));
                // The mere presence of the key switches the mode, whatever its value. It also
                // hides the generation type choice in the tree step.
                if (m_replacementsDictionary.ContainsKey("ThreeTiersEF"))
                {
                    if (infoNTier == null)
                    {
                        infoNTier = new InfoNTier();
                    }
                    infoNTier.NTier = InfoNTier.NTierType.ThreeTiersEF;
                    treeConfig.HideGenerationType = true;
                }
            }
            else
            {
                // New-project runs are rejected before anything is added to the dictionary.
                throw new NotSupportedException("WizardRunKind.AsNewProject");
            }

            m_dictContext.Add(StepIntroConfig.StepDicEntryName, new StepIntroConfig("Windows Presentation Foundation"));
            m_dictContext.Add(StepRowsetTreeSelectConfig.StepDicEntryName, treeConfig);
            m_dictContext.Add(StepNTiersProtocolConfig.StepDicEntryName, twoTierOptions);
            m_dictContext.Add(StepEDMXInfoConfig.StepDicEntryName, new StepConfigBase());

            m_dictContext.Add(StepTypedInstanceInfoConfig.StepDicEntryName, tiInfo);
            m_dictContext.Add(ContextDicEntryName.TemplateInfoEntry, templInfo);
            m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, new InfoTI(null));
            m_dictContext.Add(ContextDicEntryName.LanguageEntry, Language);
            // The n-tier entry exists only for new items where settings were loaded or created by
            // the ThreeTiersEF branch; multi-project runs leave it absent.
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
            new WizardWPFContext("Elvirio.WPF", "WPF")
        };
        }

        #endregion
    }
}
