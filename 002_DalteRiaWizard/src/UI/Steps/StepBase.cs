using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalteRia.Toolkit;
using DalteRia.Toolkit.WF;
using DalteRia.Wizard.UI.Engine;

namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Base of the wizard steps. A step finds its configuration in the context dictionary under
    /// its config key; without one it is visible, hides nothing and uses its own texts.
    /// </summary>
    public class StepBase : UserControl, IWizUIStep
    {
        private string m_strConfigKey;
        private StepConfigBase m_defaultConfig;
        private ControlTextTranslatorBase m_translator;

        protected Dictionary<string, object> m_dictContext;
        protected IWizUIEngine m_wizUIEngine;
        protected ToolTip toolTip;

        public StepBase(string strConfigKey)
        {
            m_strConfigKey = strConfigKey;
            m_defaultConfig = new StepConfigBase();
            toolTip = new ToolTip();
        }

        /// <summary>
        /// The config key is the name of the config type, e.g. "StepIntroConfig".
        /// </summary>
        public StepBase(Type typeConfig)
            : this(typeConfig.Name)
        {
        }

        public Dictionary<string, object> ContextDictionary
        {
            get { return m_dictContext; }
            set { m_dictContext = value; }
        }

        public IWizUIEngine WizUIEngine
        {
            get { return m_wizUIEngine; }
            set { m_wizUIEngine = value; }
        }

        /// <summary>
        /// The configuration the wizard registered for this step, or null.
        /// </summary>
        public StepConfigBase StepConfig
        {
            get
            {
                object objConfig = null;
                if (m_dictContext != null)
                {
                    m_dictContext.TryGetValue(m_strConfigKey, out objConfig);
                }
                return objConfig as StepConfigBase;
            }
        }

        /// <summary>
        /// The translator built by the last ShowStep; null before the step is first shown.
        /// </summary>
        public ControlTextTranslatorBase Translator
        {
            get { return m_translator; }
        }

        /// <summary>
        /// Shows or hides a control; a control the configuration hides stays hidden.
        /// </summary>
        protected void ShowControl(Control ctl, bool bShow, StepConfigBase config)
        {
            ctl.Visible = bShow && (config == null || !config.ListOfControlToHide.Contains(ctl.Name));
        }

        /// <summary>
        /// Enables or disables a control; a control the configuration disables stays disabled.
        /// </summary>
        protected void EnableControl(Control ctl, bool bEnable, StepConfigBase config)
        {
            ctl.Enabled = bEnable && (config == null || !config.ListOfControlToDisable.Contains(ctl.Name));
        }

        #region IWizUIStep

        public virtual bool CommitStep(bool bFoward)
        {
            return true;
        }

        /// <summary>
        /// Applies the configuration (hidden and disabled controls) and translates the controls:
        /// the step's own texts, with the configuration's texts for this step over them.
        /// </summary>
        public virtual void ShowStep(bool bFoward)
        {
            StepConfigBase config = StepConfig ?? m_defaultConfig;
            ControlTextTranslator translator = config.ApplyUISetting(this);
            translator.LoadNewDictionary(ControlTextTranslatorBase.MergeTranslations(DefaultTranslation, config.DefaultTranslation, true), true);
            translator.TranslateControl(this);
            m_translator = translator;
        }

        /// <summary>
        /// Visible unless the configuration says otherwise.
        /// </summary>
        public virtual bool IsVisibleStep
        {
            get
            {
                StepConfigBase config = StepConfig;
                return config == null || config.StepVisible.GetValueOrDefault(true);
            }
        }

        public virtual string Header
        {
            get { return string.Empty; }
        }

        public virtual string Description
        {
            get { return string.Empty; }
        }

        public virtual string[] DefaultTranslation
        {
            get { return null; }
        }

        public virtual bool ValidatePrerequesite(out string strError)
        {
            strError = string.Empty;
            return true;
        }

        public virtual bool IsReadyForNext
        {
            get { return true; }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
