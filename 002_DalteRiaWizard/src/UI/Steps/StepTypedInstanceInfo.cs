/*
 * This wizard step collects the settings for generating typed instances: two namespaces, base
 * classes for the rowset and the rowset tree, and four name prefixes. Each time the step is shown
 * it takes the application, the language and a shared InfoTI from the context dictionary and loads
 * the controls from that InfoTI. Edits and the generate checkbox re-run validation, and the step
 * config decides which fields can be edited. On commit it may fill the InfoTI list, validates,
 * records the checkbox state, and writes the texts back and saves them only when validation
 * passes.
 */
using Microsoft.VisualStudio.TemplateWizard;
using System;
using System.ComponentModel;
using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;
using EnvDTE;
using Microsoft.Win32;

namespace DalteRia.Wizard.UI.Steps
{
    public class StepTypedInstanceInfo : StepBase
    { 
        #region Member
        private const string REGKEY_TYPEDINST = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\Wizard\Typed Instances";
        private const string REGKEY_DATACONNECTIONS = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\DataConnections";

        private InfoTI m_tiInfo;
        private Application m_app;

        private Language m_eLanguage;
        private System.Windows.Forms.GroupBox grpPrefix;
        internal System.Windows.Forms.Label lblPrefixFldProp;
        internal System.Windows.Forms.TextBox txtPrefixFldProp;
        internal System.Windows.Forms.Label lblPrefixRowsetProp;
        internal System.Windows.Forms.TextBox txtPrefixRowsetProp;
        internal System.Windows.Forms.Label lblPrefixRowset;
        internal System.Windows.Forms.TextBox txtPrefixRowset;
        internal System.Windows.Forms.Label lblPrefixRowsetTree;
        internal System.Windows.Forms.TextBox txtPrefixRowsetTree;
        internal System.Windows.Forms.CheckBox chkGenTypedInst;
        internal System.Windows.Forms.TextBox txtRowsetBaseClass;
        internal System.Windows.Forms.TextBox txtRowsetTreeBaseClass;
        internal System.Windows.Forms.TextBox txtNamespace;
        internal System.Windows.Forms.Label lblRowsetBaseClass;
        internal System.Windows.Forms.Label lblRowsetTreeBaseClass;
        internal System.Windows.Forms.Label lblNamespace;
        private System.Windows.Forms.GroupBox grpTI;
        internal System.Windows.Forms.Label lblSecondTierNamespace;
        internal System.Windows.Forms.TextBox txtSecondTierNamespace;

        /// <summary>
        /// True only while ValidateStep runs with bValidClashName set, so IsReadyForNext runs the
        /// name-clash check and its dialog on a forward commit but not on every keystroke.
        /// </summary>
        private bool m_bValidClashName = false;
        #endregion

        #region Constructor

        public StepTypedInstanceInfo()
            : base("StepTypedInstanceInfoConfig")
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Public Properties
        
        public override bool IsVisibleStep
        {
            get
            {
                var oConfig = StepConfig as StepTypedInstanceInfoConfig;
                // The step is hidden only when the config forces generation off. For example,
                // ForceGenerateTI null or true defers to the base visibility, while false hides
                // the step.
                return (oConfig != null && oConfig.ForceGenerateTI.HasValue && !oConfig.ForceGenerateTI.Value) ? false : base.IsVisibleStep;
            }
        }

        /// <summary>
        /// Gets the Step's header text.
        /// </summary>
        public override string Header
        {
            get { return Translations.TIInfo_Header; }
        }

        /// <summary>
        /// Gets the Step's description text.
        /// </summary>
        public override string Description
        {
            get { return Translations.TIInfo_Description; }
        }

        /// <summary>
        /// Gets the Default control's translations.
        /// </summary>
        public override string[] DefaultTranslation
        {
            // Line endings are normalized to LF before splitting, so both CRLF and LF resources
            // give one entry per line.
            get { return Translations.TIInfo_Controls.Replace("\r\n", "\n").Split('\n'); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Initialize the step's infos
        /// </summary>
        private void InitInfo()
        {
            // A wrong type gives null through as; ValidatePrerequesite checks both entries and
            // their types up front.
            m_app = m_dictContext[ContextDicEntryName.ApplicationEntry] as Application;
            m_eLanguage = (Language)m_dictContext[ContextDicEntryName.LanguageEntry];

            // The InfoTI already in the context is reused so values carry across steps. If there
            // is none, a new one is created and registered so that later steps share the same
            // object.
            if (m_dictContext.ContainsKey(ContextDicEntryName.TypedInstanceGenInfoEntry))
            {
                m_tiInfo = m_dictContext[ContextDicEntryName.TypedInstanceGenInfoEntry] as InfoTI;
            }
            else
            {
                m_tiInfo = new InfoTI(null);
                m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, m_tiInfo);
            }
            // This runs on every ShowStep, so uncommitted edits in the text boxes are overwritten
            // with the stored InfoTI values.
            InitControl();
        }

        /// <summary>
        /// Update the control state
        /// </summary>
        private void UpdateControlState()
        {
            var oConfig = StepConfig as StepTypedInstanceInfoConfig;
            bool bGenTypedInst = chkGenTypedInst.Checked;

            // The seven editable text fields follow the checkbox. The second-tier namespace is
            // handled separately below.
            txtNamespace.Enabled = bGenTypedInst;
            txtRowsetTreeBaseClass.Enabled = bGenTypedInst;
            txtRowsetBaseClass.Enabled = bGenTypedInst;
            txtPrefixRowsetTree.Enabled = bGenTypedInst;
            txtPrefixRowset.Enabled = bGenTypedInst;
            txtPrefixRowsetProp.Enabled = bGenTypedInst;
            txtPrefixFldProp.Enabled = bGenTypedInst;

            // The second-tier namespace is editable only when the config forces it, and the forced
            // value decides whether it is enabled.
            if(oConfig != null && oConfig.ForceSecondTierNamespace.HasValue)
                txtSecondTierNamespace.Enabled = oConfig.ForceSecondTierNamespace.Value;
            else
            {
                txtSecondTierNamespace.Enabled = false;
                // Clearing the box means an empty string is committed as SecondTiersNamespace when
                // nothing forces it.
                txtSecondTierNamespace.Text = string.Empty;
            }

            // When ForceGenerateTI is set, grpTI is left as it is here, and the config's
            // disabled-control list governs it instead.
            if(oConfig == null || !oConfig.ForceGenerateTI.HasValue)
                grpTI.Enabled = bGenTypedInst;
        }

        /// <summary>
        /// Initialize the control
        /// </summary>
        protected void InitControl()
        {
            txtRowsetTreeBaseClass.Text = m_tiInfo.RowsetTreeBaseClass;
            txtRowsetBaseClass.Text = m_tiInfo.RowsetBaseClass;
            txtPrefixRowsetTree.Text = m_tiInfo.RowsetTreeClassPrefix;
            txtPrefixRowset.Text = m_tiInfo.RowsetClassPrefix;
            txtPrefixRowsetProp.Text = m_tiInfo.RowsetPropertyPrefix;
            txtPrefixFldProp.Text = m_tiInfo.FieldPropertyPrefix;

            txtNamespace.Text = m_tiInfo.Namespace;
            txtSecondTierNamespace.Text = m_tiInfo.SecondTiersNamespace;

            // Setting Checked raises CheckedChanged only when the value actually changes, so the
            // explicit UpdateControlState call covers the case where it stays the same.
            chkGenTypedInst.Checked = m_tiInfo.GenerateTypedInstances;
            UpdateControlState();
        }
        #endregion

        #region Overide
        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);
            InitInfo();
        }

        public override bool ValidatePrerequesite(out string strError)
        {
            bool bValidate = true;
            bValidate = m_wizUIEngine.ValidatePrerequesite(new string[] { ContextDicEntryName.ApplicationEntry, ContextDicEntryName.LanguageEntry }, new Type[] { typeof(Application), typeof(Language) }, out strError);
            return bValidate;
        }
        #endregion

        #region  Event Handler
        private void generationCheckedChanged(object sender, EventArgs e)
        {
            UpdateControlState();
            // Passing false evaluates readiness without the name-clash check.
            ValidateStep(false);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the eight text values into the given InfoTI but not GenerateTypedInstances. It is
        /// used both on a throwaway clone during validation and on the shared m_tiInfo at commit.
        /// </summary>
        public void UpdateInfo(InfoTI infoTI, string strNamespace, string strSecondTierNamespace, string strRowsetTreeBaseClass, string strRowsetBaseClass, string strPrefixRowsetTree, string strPrefixRowset, string strPrefixRowsetProp, string strPrefixFldProp)
        {
            infoTI.Namespace = strNamespace;
            infoTI.SecondTiersNamespace = strSecondTierNamespace;
            infoTI.RowsetTreeBaseClass = strRowsetTreeBaseClass;
            infoTI.RowsetBaseClass = strRowsetBaseClass;
            infoTI.RowsetTreeClassPrefix = strPrefixRowsetTree;
            infoTI.RowsetClassPrefix = strPrefixRowset;
            infoTI.RowsetPropertyPrefix = strPrefixRowsetProp;
            infoTI.FieldPropertyPrefix = strPrefixFldProp;
        }

        private bool ValidNameClash()
        {
            bool bRet = true;
            // The clone lets the candidate values be tested without changing the shared InfoTI
            // when a clash is found.
            InfoTI oTiInfo = (InfoTI)m_tiInfo.Clone();
            UpdateInfo(oTiInfo, txtNamespace.Text, txtSecondTierNamespace.Text, txtRowsetTreeBaseClass.Text, txtRowsetBaseClass.Text, txtPrefixRowsetTree.Text, txtPrefixRowset.Text, txtPrefixRowsetProp.Text, txtPrefixFldProp.Text);

            // Update in memory Info
            TypedInstanceNameClash oTypedInstClash = new TypedInstanceNameClash(m_eLanguage, oTiInfo);
            // IsNameClash returns true when a clash exists, so the result is negated to mean
            // valid.
            bRet = !oTypedInstClash.IsNameClash(m_app);

            if (!bRet)
            {
                // The dialog shows the clashes modally and is disposed on close, and the step then
                // reports not ready.
                using (DisplayClashDlg oDlg = new DisplayClashDlg(oTypedInstClash))
                    oDlg.ShowDialog(this);
            }

            return bRet;
        }
        

        public override bool IsReadyForNext
        {
            get
            {
                bool bRet = false;
                if (chkGenTypedInst.Checked)
                {
                    // While generation is on, only the two base-class fields are required and the
                    // other fields may stay empty. The clash check runs only after both are filled
                    // and the flag is set. With the box unchecked, the step is always ready.
                    bRet = !string.IsNullOrEmpty(txtRowsetTreeBaseClass.Text) && !string.IsNullOrEmpty(txtRowsetBaseClass.Text);
                    if (m_bValidClashName && bRet)
                    {
                        bRet = ValidNameClash();
                    }
                }
                else
                    bRet = true;

                return bRet;
            }
        }

        private void typedInstanceInfosChanged(object sender, EventArgs e)
        {
            ValidateStep(false);
        }

        private bool ValidateStep(bool bValidClashName)
        {
            bool bValid = false;

            try
            {
                m_bValidClashName = bValidClashName;
                bValid = IsReadyForNext;
            }
            finally
            {
                // The finally block resets the flag even if the clash check throws, so later
                // keystroke validations never open the dialog.
                m_bValidClashName = false;
            }

            return bValid;
        }

        public override bool CommitStep(bool bForward)
        {
            bool bRet = false;
            var oConfig = StepConfig as StepTypedInstanceInfoConfig;
            // When the config forces ListOfItems to true, FillList is skipped.
            bool bForceListOfItems = (oConfig != null && oConfig.ForceListOfItems.HasValue && oConfig.ForceListOfItems.Value) ? true : false;

            // Fill list
            if (bForward && !bForceListOfItems) 
            {
                // The list is filled only when moving forward, before the validation that may use
                // it.
                m_tiInfo.FillList(m_app);
            }

            // Check validity
            bRet = ValidateStep(bForward);


            // Update values - must do after validity
            m_tiInfo.GenerateTypedInstances = chkGenTypedInst.Checked;

            // For example, moving backward validates without the clash check, so filled base-class
            // fields still get written and saved. GenerateTypedInstances is recorded whatever the
            // outcome.
            if (bRet)
            {
                UpdateInfo(m_tiInfo, txtNamespace.Text, txtSecondTierNamespace.Text, txtRowsetTreeBaseClass.Text, txtRowsetBaseClass.Text, txtPrefixRowsetTree.Text, txtPrefixRowset.Text, txtPrefixRowsetProp.Text, txtPrefixFldProp.Text);
                // The save comes after UpdateInfo so that the stored settings match the committed
                // values.
                m_tiInfo.SaveToRegistry();
            }

            return bRet;
        }
        #endregion

       
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every text box except txtSecondTierNamespace raises typedInstanceInfosChanged on edit.
        /// chkGenTypedInst is added to the step itself rather than to grpTI, so it stays usable
        /// when grpTI is disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpPrefix = new System.Windows.Forms.GroupBox();
            this.lblPrefixFldProp = new System.Windows.Forms.Label();
            this.txtPrefixFldProp = new System.Windows.Forms.TextBox();
            this.lblPrefixRowsetProp = new System.Windows.Forms.Label();
            this.txtPrefixRowsetProp = new System.Windows.Forms.TextBox();
            this.lblPrefixRowset = new System.Windows.Forms.Label();
            this.txtPrefixRowset = new System.Windows.Forms.TextBox();
            this.lblPrefixRowsetTree = new System.Windows.Forms.Label();
            this.txtPrefixRowsetTree = new System.Windows.Forms.TextBox();
            this.chkGenTypedInst = new System.Windows.Forms.CheckBox();
            this.txtRowsetBaseClass = new System.Windows.Forms.TextBox();
            this.txtRowsetTreeBaseClass = new System.Windows.Forms.TextBox();
            this.txtNamespace = new System.Windows.Forms.TextBox();
            this.lblRowsetBaseClass = new System.Windows.Forms.Label();
            this.lblRowsetTreeBaseClass = new System.Windows.Forms.Label();
            this.lblNamespace = new System.Windows.Forms.Label();
            this.grpTI = new System.Windows.Forms.GroupBox();
            this.lblSecondTierNamespace = new System.Windows.Forms.Label();
            this.txtSecondTierNamespace = new System.Windows.Forms.TextBox();
            this.grpPrefix.SuspendLayout();
            this.grpTI.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpPrefix
            // 
            this.grpPrefix.Controls.Add(this.txtPrefixFldProp);
            this.grpPrefix.Controls.Add(this.txtPrefixRowsetProp);
            this.grpPrefix.Controls.Add(this.txtPrefixRowset);
            this.grpPrefix.Controls.Add(this.txtPrefixRowsetTree);
            this.grpPrefix.Controls.Add(this.lblPrefixFldProp);
            this.grpPrefix.Controls.Add(this.lblPrefixRowsetProp);
            this.grpPrefix.Controls.Add(this.lblPrefixRowset);
            this.grpPrefix.Controls.Add(this.lblPrefixRowsetTree);
            this.grpPrefix.Location = new System.Drawing.Point(9, 118);
            this.grpPrefix.Name = "grpPrefix";
            this.grpPrefix.Size = new System.Drawing.Size(449, 119);
            this.grpPrefix.TabIndex = 8;
            this.grpPrefix.TabStop = false;
            this.grpPrefix.Text = "Prefix";
            // 
            // lblPrefixFldProp
            // 
            this.lblPrefixFldProp.AutoSize = true;
            this.lblPrefixFldProp.Location = new System.Drawing.Point(3, 95);
            this.lblPrefixFldProp.Name = "lblPrefixFldProp";
            this.lblPrefixFldProp.Size = new System.Drawing.Size(84, 15);
            this.lblPrefixFldProp.TabIndex = 6;
            this.lblPrefixFldProp.Text = "Field Property";
            // 
            // txtPrefixFldProp
            // 
            this.txtPrefixFldProp.Location = new System.Drawing.Point(172, 92);
            this.txtPrefixFldProp.Name = "txtPrefixFldProp";
            this.txtPrefixFldProp.Size = new System.Drawing.Size(272, 23);
            this.txtPrefixFldProp.TabIndex = 7;
            this.txtPrefixFldProp.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // lblPrefixRowsetProp
            // 
            this.lblPrefixRowsetProp.AutoSize = true;
            this.lblPrefixRowsetProp.Location = new System.Drawing.Point(3, 70);
            this.lblPrefixRowsetProp.Name = "lblPrefixRowsetProp";
            this.lblPrefixRowsetProp.Size = new System.Drawing.Size(96, 15);
            this.lblPrefixRowsetProp.TabIndex = 4;
            this.lblPrefixRowsetProp.Text = "Rowset Property";
            // 
            // txtPrefixRowsetProp
            // 
            this.txtPrefixRowsetProp.Location = new System.Drawing.Point(172, 67);
            this.txtPrefixRowsetProp.Name = "txtPrefixRowsetProp";
            this.txtPrefixRowsetProp.Size = new System.Drawing.Size(272, 23);
            this.txtPrefixRowsetProp.TabIndex = 5;
            this.txtPrefixRowsetProp.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // lblPrefixRowset
            // 
            this.lblPrefixRowset.AutoSize = true;
            this.lblPrefixRowset.Location = new System.Drawing.Point(3, 45);
            this.lblPrefixRowset.Name = "lblPrefixRowset";
            this.lblPrefixRowset.Size = new System.Drawing.Size(79, 15);
            this.lblPrefixRowset.TabIndex = 2;
            this.lblPrefixRowset.Text = "Rowset Class";
            // 
            // txtPrefixRowset
            // 
            this.txtPrefixRowset.Location = new System.Drawing.Point(172, 42);
            this.txtPrefixRowset.Name = "txtPrefixRowset";
            this.txtPrefixRowset.Size = new System.Drawing.Size(272, 23);
            this.txtPrefixRowset.TabIndex = 3;
            this.txtPrefixRowset.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // lblPrefixRowsetTree
            // 
            this.lblPrefixRowsetTree.AutoSize = true;
            this.lblPrefixRowsetTree.Location = new System.Drawing.Point(3, 20);
            this.lblPrefixRowsetTree.Name = "lblPrefixRowsetTree";
            this.lblPrefixRowsetTree.Size = new System.Drawing.Size(104, 15);
            this.lblPrefixRowsetTree.TabIndex = 0;
            this.lblPrefixRowsetTree.Text = "Rowset Tree Class";
            // 
            // txtPrefixRowsetTree
            // 
            this.txtPrefixRowsetTree.Location = new System.Drawing.Point(172, 16);
            this.txtPrefixRowsetTree.Name = "txtPrefixRowsetTree";
            this.txtPrefixRowsetTree.Size = new System.Drawing.Size(272, 23);
            this.txtPrefixRowsetTree.TabIndex = 1;
            this.txtPrefixRowsetTree.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // chkGenTypedInst
            // 
            this.chkGenTypedInst.AutoSize = true;
            this.chkGenTypedInst.Location = new System.Drawing.Point(8, 2);
            this.chkGenTypedInst.Name = "chkGenTypedInst";
            this.chkGenTypedInst.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.chkGenTypedInst.Size = new System.Drawing.Size(167, 19);
            this.chkGenTypedInst.TabIndex = 0;
            this.chkGenTypedInst.Text = "Generate Typed Instances";
            this.chkGenTypedInst.CheckedChanged += new System.EventHandler(this.generationCheckedChanged);
            // 
            // txtRowsetBaseClass
            // 
            this.txtRowsetBaseClass.Location = new System.Drawing.Point(181, 96);
            this.txtRowsetBaseClass.Name = "txtRowsetBaseClass";
            this.txtRowsetBaseClass.Size = new System.Drawing.Size(272, 23);
            this.txtRowsetBaseClass.TabIndex = 7;
            this.txtRowsetBaseClass.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // txtRowsetTreeBaseClass
            // 
            this.txtRowsetTreeBaseClass.Location = new System.Drawing.Point(181, 70);
            this.txtRowsetTreeBaseClass.Name = "txtRowsetTreeBaseClass";
            this.txtRowsetTreeBaseClass.Size = new System.Drawing.Size(272, 23);
            this.txtRowsetTreeBaseClass.TabIndex = 5;
            this.txtRowsetTreeBaseClass.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // txtNamespace
            // 
            this.txtNamespace.Location = new System.Drawing.Point(181, 18);
            this.txtNamespace.Name = "txtNamespace";
            this.txtNamespace.Size = new System.Drawing.Size(272, 23);
            this.txtNamespace.TabIndex = 1;
            this.txtNamespace.TextChanged += new System.EventHandler(this.typedInstanceInfosChanged);
            // 
            // lblRowsetBaseClass
            // 
            this.lblRowsetBaseClass.AutoSize = true;
            this.lblRowsetBaseClass.Location = new System.Drawing.Point(10, 99);
            this.lblRowsetBaseClass.Name = "lblRowsetBaseClass";
            this.lblRowsetBaseClass.Size = new System.Drawing.Size(108, 15);
            this.lblRowsetBaseClass.TabIndex = 6;
            this.lblRowsetBaseClass.Text = "Rowset Base Class";
            // 
            // lblRowsetTreeBaseClass
            // 
            this.lblRowsetTreeBaseClass.AutoSize = true;
            this.lblRowsetTreeBaseClass.Location = new System.Drawing.Point(10, 73);
            this.lblRowsetTreeBaseClass.Name = "lblRowsetTreeBaseClass";
            this.lblRowsetTreeBaseClass.Size = new System.Drawing.Size(133, 15);
            this.lblRowsetTreeBaseClass.TabIndex = 4;
            this.lblRowsetTreeBaseClass.Text = "Rowset Tree Base Class";
            // 
            // lblNamespace
            // 
            this.lblNamespace.AutoSize = true;
            this.lblNamespace.Location = new System.Drawing.Point(10, 21);
            this.lblNamespace.Name = "lblNamespace";
            this.lblNamespace.Size = new System.Drawing.Size(70, 15);
            this.lblNamespace.TabIndex = 0;
            this.lblNamespace.Text = "Namespace";
            // 
            // grpTI
            // 
            this.grpTI.Controls.Add(this.txtSecondTierNamespace);
            this.grpTI.Controls.Add(this.txtRowsetBaseClass);
            this.grpTI.Controls.Add(this.txtNamespace);
            this.grpTI.Controls.Add(this.txtRowsetTreeBaseClass);
            this.grpTI.Controls.Add(this.lblSecondTierNamespace);
            this.grpTI.Controls.Add(this.lblNamespace);
            this.grpTI.Controls.Add(this.grpPrefix);
            this.grpTI.Controls.Add(this.lblRowsetTreeBaseClass);
            this.grpTI.Controls.Add(this.lblRowsetBaseClass);
            this.grpTI.Location = new System.Drawing.Point(4, 3);
            this.grpTI.Name = "grpTI";
            this.grpTI.Size = new System.Drawing.Size(464, 247);
            this.grpTI.TabIndex = 0;
            this.grpTI.TabStop = false;
            // 
            // lblSecondTierNamespace
            // 
            this.lblSecondTierNamespace.AutoSize = true;
            this.lblSecondTierNamespace.Location = new System.Drawing.Point(10, 47);
            this.lblSecondTierNamespace.Name = "lblSecondTierNamespace";
            this.lblSecondTierNamespace.Size = new System.Drawing.Size(113, 15);
            this.lblSecondTierNamespace.TabIndex = 2;
            this.lblSecondTierNamespace.Text = "Namespace (2-Tier)";
            // 
            // txtSecondTierNamespace
            // 
            this.txtSecondTierNamespace.Location = new System.Drawing.Point(182, 44);
            this.txtSecondTierNamespace.Name = "txtSecondTierNamespace";
            this.txtSecondTierNamespace.Size = new System.Drawing.Size(272, 23);
            this.txtSecondTierNamespace.TabIndex = 3;
            // 
            // StepTypedInstanceInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkGenTypedInst);
            this.Controls.Add(this.grpTI);
            this.Name = "StepTypedInstanceInfo";
            this.grpPrefix.ResumeLayout(false);
            this.grpPrefix.PerformLayout();
            this.grpTI.ResumeLayout(false);
            this.grpTI.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

}
