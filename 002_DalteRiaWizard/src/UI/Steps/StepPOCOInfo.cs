/*
 * Wizard step that edits the POCO adapter options of the shared InfoTI: whether adapters are
 * generated, the class, field and field-state prefixes, and data contract use. ShowStep loads the
 * application, language and InfoTI from the context dictionary and fills the controls.
 * IsVisibleStep and UpdateControlState read the forcing flags that the tier step writes into the
 * StepTypedInstanceInfoConfig object. CommitStep may first fill the item list, then validates,
 * running the name-clash check only when moving forward. On success it copies the prefixes into
 * InfoTI and calls SaveToRegistry.
 */
using System;
using System.Windows.Forms;

using EnvDTE;

using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;
using DalteRia.Wizard.UI.Engine;

namespace DalteRia.Wizard.UI.Steps
{
	public class StepPOCOInfo : StepBase
	{
		private const string		REGKEY_TYPEDINST			= "SOFTWARE\\Elvirio SQL\\Rep++studio\\08.00.000\\Wizard\\Typed Instances";
		private const string		REGKEY_DATACONNECTIONS		= "SOFTWARE\\Elvirio SQL\\Rep++studio\\08.00.000\\DataConnections";

		private InfoTI				m_tiInfo			= null;
		private Application			m_app				= null;
		private Language			m_eLanguage;

		internal System.Windows.Forms.CheckBox chkGenPOCOAdapters;
		private System.Windows.Forms.GroupBox grpPOCO;
		internal System.Windows.Forms.Label lblUseDataContract;
		internal System.Windows.Forms.TextBox txtPrefixPOCOFieldState;
		internal System.Windows.Forms.Label lblPrefixPOCOFieldState;
		private System.Windows.Forms.RadioButton rbDataContractYes;
		internal System.Windows.Forms.TextBox txtPrefixPOCO;
		private System.Windows.Forms.RadioButton rbDataContractNo;
		internal System.Windows.Forms.Label lblPrefixPOCO;
		internal System.Windows.Forms.TextBox txtPrefixPOCOField;
		internal System.Windows.Forms.Label lblPrefixPOCOField;

		/// <summary>
		/// Set to true only for the duration of ValidateStep, so the clash check and its dialog run
		/// only from that path and not on every read of IsReadyForNext.
		/// </summary>
		private bool				m_bValidClashName	= false;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// This config name matches the context key under which the tier step looks up the config
		/// object and sets its forcing flags.
		/// </summary>
		public StepPOCOInfo() :
			base("StepTypedInstanceInfoConfig")
		{
			InitializeComponent();
		}

		public override string Header
		{
			get
			{
				return Translations.PocoInfo_Header;
			}
		}

		public override string Description
		{
			get
			{
				return Translations.PocoInfo_Description;
			}
		}

		public override string[] DefaultTranslation
		{
			get
			{
				return Translations.PocoInfo_Controls.Replace("\r\n", "\n").Split('\n');
			}
		}

		public override bool IsVisibleStep
		{
			get
			{// get radio button from N-tier config step (to force visibility or not), if not exist use default visibility
				// Because && binds tighter than ?:, the step is hidden only when the config exists
				// and ForceGenerateTI is exactly false. A null flag, meaning no forcing, falls
				// back to the base visibility.
				return StepConfig as StepTypedInstanceInfoConfig != null &&
					(StepConfig as StepTypedInstanceInfoConfig).ForceGenerateTI == false ? false : base.IsVisibleStep;
			}
		}

		#region private
		private void InitInfo()
		{
			m_app		= m_dictContext[ContextDicEntryName.ApplicationEntry] as Application;
			// Both entries are required here; ValidatePrerequesite checks for them along with
			// their expected types.
			m_eLanguage	= (Language)m_dictContext[ContextDicEntryName.LanguageEntry];

			if (m_dictContext.ContainsKey(ContextDicEntryName.TypedInstanceGenInfoEntry))
			{
				m_tiInfo	= m_dictContext[ContextDicEntryName.TypedInstanceGenInfoEntry] as InfoTI;
			}
			else
			{
				// Created with no project when no earlier step registered one, then registered so
				// that this step's commits are shared.
				m_tiInfo	= new InfoTI((Project)null);
				m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, m_tiInfo);	
			}

			InitControl();
		}

		private void UpdateControlState()
		{
			bool bGeneratePOCO				= chkGenPOCOAdapters.Checked;
            StepTypedInstanceInfoConfig stepConfig = StepConfig as StepTypedInstanceInfoConfig;

			// While the tier step forces POCO generation, the group's enabled state is left as it
			// is instead of following the checkbox.
			if(stepConfig == null || stepConfig.ForceGeneratePOCO == null)	grpPOCO.Enabled	= bGeneratePOCO;
		}
         
		protected void InitControl()
		{
			// POCO
			txtPrefixPOCOFieldState.Text	= m_tiInfo.POCOFieldStatePropertyPrefix;
			txtPrefixPOCO.Text				= m_tiInfo.POCOPrefix;
			txtPrefixPOCOField.Text			= m_tiInfo.POCOFieldPropertyPrefix;

			// Setting Checked raises generationCheckedChanged when the value changes, which reruns
			// UpdateControlState and a validation without the clash check.
			chkGenPOCOAdapters.Checked		= m_tiInfo.GeneratePOCOAdaptors;
			rbDataContractYes.Checked		= m_tiInfo.UseDataContract;

			UpdateControlState();
		}

		public override void ShowStep(bool bFoward)
		{
			base.ShowStep(bFoward);
			InitInfo();
		}

        public override bool ValidatePrerequesite(out string strError)
        {
            bool bReturn = true;

            // Only the application and language entries are required, because InitInfo creates the
            // InfoTI entry on demand.
            bReturn = m_wizUIEngine.ValidatePrerequesite(new string[] { ContextDicEntryName.ApplicationEntry,
																			 ContextDicEntryName.LanguageEntry},
																	 new Type[] { typeof(Application), 
																			 typeof(Language)},
																	out strError);
            return bReturn;
        }

        // event

        private void generationCheckedChanged(object sender, EventArgs e)
        {
            UpdateControlState();
            // Passes false, so editing never brings up the clash dialog; only the prefix check
            // runs.
            ValidateStep(false);
        }		

		public void UpdateInfo(InfoTI infoTI, string strPrefixPOCO, string strPrefixPOCOField, string strPrefixPOCOFieldState, bool bDataContractYes)
		{
			infoTI.POCOPrefix				= strPrefixPOCO;
			infoTI.POCOFieldPropertyPrefix	= strPrefixPOCOField;
			infoTI.POCOFieldStatePropertyPrefix	= strPrefixPOCOFieldState;
			infoTI.UseDataContract			= bDataContractYes;
		}

		private bool ValidNameClash()
        {
            TypedInstanceNameClash oTIClash;
			InfoTI infoTI;
            bool bReturn = true;

			// Works on a clone so the candidate prefixes can be tested without altering the shared
			// InfoTI before the step is committed.
			infoTI = (InfoTI)m_tiInfo.Clone();
				
			UpdateInfo(infoTI,
						txtPrefixPOCO.Text,
						txtPrefixPOCOField.Text,
						txtPrefixPOCOFieldState.Text,
						rbDataContractYes.Checked);

			oTIClash = new TypedInstanceNameClash(m_eLanguage, infoTI);

            // Verify name clash - generate names and verify if they exit
            bReturn = !oTIClash.IsNameClash(m_app);

            // On a clash, a modal dialog lists the conflicts and the step reports that it is not
            // ready.
            if(!bReturn)
            {
				using (DisplayClashDlg oDlgTableClash = new DisplayClashDlg(oTIClash))
				{
					oDlgTableClash.ShowDialog(this);
				}
            }

            return bReturn;
        }
		#endregion private

		#region public
		//public functions
		
		public override bool IsReadyForNext
		{
			get
			{
				bool bReturn;

				// POCO prefix
				if(chkGenPOCOAdapters.Checked)
				{
					// An empty class prefix blocks the step only while adapters are generated;
					// with the checkbox off, any prefix is accepted.
					bReturn = !string.IsNullOrEmpty(txtPrefixPOCO.Text);

					// if namespace, table, POCO maker check clash
					if(m_bValidClashName && bReturn)
						bReturn = ValidNameClash();
				}
				else
					bReturn = true;

				return bReturn;
			}
		}

		private bool ValidateStep(bool bValidClashName)
		{
			bool bReturn;

			try
			{
				// The finally block resets the flag even if the clash check throws, so later reads
				// of IsReadyForNext never show the dialog.
				m_bValidClashName = bValidClashName;

				bReturn = IsReadyForNext;
			}
			finally
			{
				m_bValidClashName = false;
			}
			return bReturn;
		}

        public override bool CommitStep(bool bForward)
        {
			bool bReturn;
			StepTypedInstanceInfoConfig stepTIConfig = StepConfig as StepTypedInstanceInfoConfig;
			// Config give information if we can list item or not
			bool bEmptyListWanted = stepTIConfig != null && stepTIConfig.ForceListOfItems == true;

			// Moving back skips both the list fill and the clash check; moving forward fills the
			// list before ValidateStep runs.
			if(bForward && !bEmptyListWanted)
				m_tiInfo.FillList(m_app);

            bReturn = ValidateStep(bForward);

			// table
			m_tiInfo.GeneratePOCOAdaptors	= chkGenPOCOAdapters.Checked;
            
			// The adapter flag above is stored even when validation fails. The prefixes and the
			// data contract choice are written, and SaveToRegistry called, only on success.
			if(bReturn)
			{
				UpdateInfo(m_tiInfo,
							txtPrefixPOCO.Text,
							txtPrefixPOCOField.Text,
							txtPrefixPOCOFieldState.Text,
							rbDataContractYes.Checked);
				
				m_tiInfo.SaveToRegistry();
			}

            return bReturn;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion public

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.chkGenPOCOAdapters = new System.Windows.Forms.CheckBox();
			this.grpPOCO = new System.Windows.Forms.GroupBox();
			this.txtPrefixPOCOField = new System.Windows.Forms.TextBox();
			this.lblPrefixPOCOField = new System.Windows.Forms.Label();
			this.lblUseDataContract = new System.Windows.Forms.Label();
			this.txtPrefixPOCOFieldState = new System.Windows.Forms.TextBox();
			this.lblPrefixPOCOFieldState = new System.Windows.Forms.Label();
			this.rbDataContractYes = new System.Windows.Forms.RadioButton();
			this.txtPrefixPOCO = new System.Windows.Forms.TextBox();
			this.rbDataContractNo = new System.Windows.Forms.RadioButton();
			this.lblPrefixPOCO = new System.Windows.Forms.Label();
			this.grpPOCO.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkGenPOCOAdapters
			// 
			this.chkGenPOCOAdapters.AutoSize = true;
			this.chkGenPOCOAdapters.Location = new System.Drawing.Point(17, 11);
			this.chkGenPOCOAdapters.Name = "chkGenPOCOAdapters";
			this.chkGenPOCOAdapters.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.chkGenPOCOAdapters.Size = new System.Drawing.Size(150, 17);
			this.chkGenPOCOAdapters.TabIndex = 1;
			this.chkGenPOCOAdapters.Text = "Generate POCO Adapters";
			this.chkGenPOCOAdapters.CheckedChanged += new System.EventHandler(this.generationCheckedChanged);
			// 
			// grpPOCO
			// 
			this.grpPOCO.Controls.Add(this.txtPrefixPOCOField);
			this.grpPOCO.Controls.Add(this.lblPrefixPOCOField);
			this.grpPOCO.Controls.Add(this.lblUseDataContract);
			this.grpPOCO.Controls.Add(this.txtPrefixPOCOFieldState);
			this.grpPOCO.Controls.Add(this.lblPrefixPOCOFieldState);
			this.grpPOCO.Controls.Add(this.rbDataContractYes);
			this.grpPOCO.Controls.Add(this.txtPrefixPOCO);
			this.grpPOCO.Controls.Add(this.rbDataContractNo);
			this.grpPOCO.Controls.Add(this.lblPrefixPOCO);
			this.grpPOCO.Location = new System.Drawing.Point(13, 12);
			this.grpPOCO.Name = "grpPOCO";
			this.grpPOCO.Size = new System.Drawing.Size(456, 135);
			this.grpPOCO.TabIndex = 0;
			this.grpPOCO.TabStop = false;
			// 
			// txtPrefixPOCOField
			// 
			this.txtPrefixPOCOField.Location = new System.Drawing.Point(210, 44);
			this.txtPrefixPOCOField.Name = "txtPrefixPOCOField";
			this.txtPrefixPOCOField.Size = new System.Drawing.Size(237, 20);
			this.txtPrefixPOCOField.TabIndex = 3;
			// 
			// lblPrefixPOCOField
			// 
			this.lblPrefixPOCOField.AutoSize = true;
			this.lblPrefixPOCOField.Location = new System.Drawing.Point(10, 47);
			this.lblPrefixPOCOField.Name = "lblPrefixPOCOField";
			this.lblPrefixPOCOField.Size = new System.Drawing.Size(57, 13);
			this.lblPrefixPOCOField.TabIndex = 2;
			this.lblPrefixPOCOField.Text = "Field prefix";
			// 
			// lblUseDataContract
			// 
			this.lblUseDataContract.AutoSize = true;
			this.lblUseDataContract.Location = new System.Drawing.Point(10, 99);
			this.lblUseDataContract.Name = "lblUseDataContract";
			this.lblUseDataContract.Size = new System.Drawing.Size(96, 13);
			this.lblUseDataContract.TabIndex = 6;
			this.lblUseDataContract.Text = "Use Datacontracts";
			// 
			// txtPrefixPOCOFieldState
			// 
			this.txtPrefixPOCOFieldState.Location = new System.Drawing.Point(210, 70);
			this.txtPrefixPOCOFieldState.Name = "txtPrefixPOCOFieldState";
			this.txtPrefixPOCOFieldState.Size = new System.Drawing.Size(237, 20);
			this.txtPrefixPOCOFieldState.TabIndex = 5;
			// 
			// lblPrefixPOCOFieldState
			// 
			this.lblPrefixPOCOFieldState.AutoSize = true;
			this.lblPrefixPOCOFieldState.Location = new System.Drawing.Point(10, 73);
			this.lblPrefixPOCOFieldState.Name = "lblPrefixPOCOFieldState";
			this.lblPrefixPOCOFieldState.Size = new System.Drawing.Size(85, 13);
			this.lblPrefixPOCOFieldState.TabIndex = 4;
			this.lblPrefixPOCOFieldState.Text = "Field State prefix";
			// 
			// rbDataContractYes
			// 
			this.rbDataContractYes.AutoSize = true;
			this.rbDataContractYes.Location = new System.Drawing.Point(210, 95);
			this.rbDataContractYes.Name = "rbDataContractYes";
			this.rbDataContractYes.Size = new System.Drawing.Size(43, 17);
			this.rbDataContractYes.TabIndex = 7;
			this.rbDataContractYes.Text = "Yes";
			this.rbDataContractYes.UseVisualStyleBackColor = true;
			// 
			// txtPrefixPOCO
			// 
			this.txtPrefixPOCO.Location = new System.Drawing.Point(210, 18);
			this.txtPrefixPOCO.Name = "txtPrefixPOCO";
			this.txtPrefixPOCO.Size = new System.Drawing.Size(237, 20);
			this.txtPrefixPOCO.TabIndex = 1;
			// 
			// rbDataContractNo
			// 
			this.rbDataContractNo.AutoSize = true;
			this.rbDataContractNo.Checked = true;
			this.rbDataContractNo.Location = new System.Drawing.Point(259, 95);
			this.rbDataContractNo.Name = "rbDataContractNo";
			this.rbDataContractNo.Size = new System.Drawing.Size(39, 17);
			this.rbDataContractNo.TabIndex = 8;
			this.rbDataContractNo.TabStop = true;
			this.rbDataContractNo.Text = "No";
			this.rbDataContractNo.UseVisualStyleBackColor = true;
			// 
			// lblPrefixPOCO
			// 
			this.lblPrefixPOCO.AutoSize = true;
			this.lblPrefixPOCO.Location = new System.Drawing.Point(10, 21);
			this.lblPrefixPOCO.Name = "lblPrefixPOCO";
			this.lblPrefixPOCO.Size = new System.Drawing.Size(60, 13);
			this.lblPrefixPOCO.TabIndex = 0;
			this.lblPrefixPOCO.Text = "Class prefix";
			// 
			// StepPOCOInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkGenPOCOAdapters);
			this.Controls.Add(this.grpPOCO);
			this.Name = "StepPOCOInfo";
			this.grpPOCO.ResumeLayout(false);
			this.grpPOCO.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
