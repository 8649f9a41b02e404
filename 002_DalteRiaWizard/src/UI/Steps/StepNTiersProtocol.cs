/*
 * Wizard step where the user picks a two-tier, three-tier or three-tier Entity Framework layout,
 * plus where typed instances go and which web service protocol to use. ShowStep pulls the shared
 * InfoNTier from the context dictionary, creating it on the first visit, and mirrors it into the
 * radio buttons. rbTiers_CheckedChanged then enables only the option group that fits the chosen
 * tier. CommitStep writes the selection back and pushes derived generation flags into the
 * typed-instance config step, the shared InfoTI and the EDMX step's visibility. It must run after
 * ShowStep, which sets both info fields.
 */
using System;
using DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
	public class StepNTiersProtocol : StepBase
	{
		/// <summary>
		/// Shared with other steps through the context dictionary; it stays null until InitControl
		/// runs, so CommitStep depends on ShowStep having been called first.
		/// </summary>
		private InfoNTier	m_ntierInfo		= null;
		private InfoWebServiceProtocol m_protocolInfo = null;

		private System.Windows.Forms.GroupBox grpWebSrvGen;
		private System.Windows.Forms.CheckBox cbBoth;
		private System.Windows.Forms.RadioButton rbGeneric;
		private System.Windows.Forms.RadioButton rbSpecific;
		private System.Windows.Forms.RadioButton rbThreeTier;
		private System.Windows.Forms.RadioButton rbTwoTier;
		private System.Windows.Forms.GroupBox grpTwoTier;
		private System.Windows.Forms.RadioButton rbTypeInstanceSame;
		private System.Windows.Forms.RadioButton rbNoTypedInstance;
		private System.Windows.Forms.RadioButton rbTypeInstanceSeparate;
		private System.Windows.Forms.RadioButton rbEF;
		private System.ComponentModel.IContainer components = null;

		public StepNTiersProtocol()
			: base("StepNTiersProtocolConfig")
		{
			InitializeComponent();
		}

		protected StepNTiersProtocol(Type typeConfig)
			: base(typeConfig)
		{
			InitializeComponent();
		}

		#region Private
		private void InitControl()
		{
			// Reuses tier info left by an earlier visit or another step. Otherwise a new default
			// instance is registered, so CommitStep and later steps work on the same object.
			if(m_dictContext.ContainsKey(ContextDicEntryName.NTierInfoEntry))
			{
				m_ntierInfo = (InfoNTier)m_dictContext[ContextDicEntryName.NTierInfoEntry];
			}
			else
			{
				m_ntierInfo = new InfoNTier();
				m_dictContext.Add(ContextDicEntryName.NTierInfoEntry, m_ntierInfo);
			}

			// There is no default case, so an unlisted tier value leaves whichever radio is
			// already checked; on a first visit that is rbTwoTier, as set in the designer.
			switch (m_ntierInfo.NTier)
			{
				case InfoNTier.NTierType.TwoTiers:	rbTwoTier.Checked	= true; break;
				case InfoNTier.NTierType.ThreeTiers:	rbThreeTier.Checked	= true; break;

				case InfoNTier.NTierType.ThreeTiersEF:	rbEF.Checked	= true; break;
			}

			m_protocolInfo = m_ntierInfo.InfoWebServiceProtocol;

			// Any value other than the two assembly options, including NoTypedInstances, selects
			// rbNoTypedInstance.
			if(m_ntierInfo.TwoTierTI == InfoNTier.TwoTierOptions.TypedInstancesInSameAssembly)
				rbTypeInstanceSame.Checked = true;
			else if (m_ntierInfo.TwoTierTI == InfoNTier.TwoTierOptions.TypedInstancesInSeparateAssembly)
				rbTypeInstanceSeparate.Checked = true;
			else
				rbNoTypedInstance.Checked = true;

			if(m_protocolInfo.ProtocoleType == WSProtocolType.POCO)
				rbSpecific.Checked = true;
			else 
				rbGeneric.Checked= true;

			rbGeneric.Checked = (m_protocolInfo.ProtocoleType == WSProtocolType.Generic);
		}

		// +++ ACTION EVENTS +++
		private void rbTiers_CheckedChanged(object sender, EventArgs e)
		{
			// Wired to all three tier radios. CheckedChanged fires both for the radio being
			// cleared and the one being set, so the state is read from the buttons rather than
			// from sender. Two-tier enables only the typed-instance group, three-tier only the
			// protocol group, and Entity Framework neither.
			if(rbTwoTier.Checked) 
			{
				grpTwoTier.Enabled	=  true;
				grpWebSrvGen.Enabled	=  false;
			}
			else if(rbThreeTier.Checked) 
			{
				grpTwoTier.Enabled	=  false;
				grpWebSrvGen.Enabled	=  true;
			}
			else if(rbEF.Checked) 
			{
				grpTwoTier.Enabled	=  false;
				grpWebSrvGen.Enabled	=  false;
			}
		}
		#endregion

		#region Properties
		public override string Header
		{
			get
			{
				return Translations.NTiers_Header;
			}
		}

		public override string Description
		{
			get
			{
				return Translations.NTiers_Description;
			}
		}

		public override string[] DefaultTranslation
		{
			get
			{
				// Normalises CRLF to LF before splitting, so the captions come out one per line
				// whichever line ending the resource holds.
				return Translations.NTiers_Controls.Replace("\r\n", "\n").Split('\n');
			}
		}
		#endregion Properties

		#region Step Functions
		public override void ShowStep(bool bFoward)
		{
			base.ShowStep(bFoward);
			InitControl();
		}

		/// <summary>
		/// Always returns true, so this step never blocks navigation.
		/// </summary>
		public override bool CommitStep(bool bFoward)
		{
			StepTypedInstanceInfoConfig oStepTIinfo = null;
			StepConfigBase oStepEdmxInfo = null;
			InfoTI tiInfo = null;

			bool?	bGenerateTypedInstance	= null;
			bool?	bGenerateAdapterPOCO	= null;
			bool?   bGenerateNameSpace      = null;

			if(rbTwoTier.Checked)
				m_ntierInfo.NTier = InfoNTier.NTierType.TwoTiers;
			else if(rbThreeTier.Checked)
				m_ntierInfo.NTier = InfoNTier.NTierType.ThreeTiers;
			else if (rbEF.Checked)
				m_ntierInfo.NTier = InfoNTier.NTierType.ThreeTiersEF;

			// The typed-instance and protocol choices are stored even while their group is
			// disabled for the chosen tier, so switching back later restores them.
			if(rbTypeInstanceSame.Checked)
				m_ntierInfo.TwoTierTI = InfoNTier.TwoTierOptions.TypedInstancesInSameAssembly;
			else if(rbTypeInstanceSeparate.Checked)
				m_ntierInfo.TwoTierTI = InfoNTier.TwoTierOptions.TypedInstancesInSeparateAssembly;
			else
				m_ntierInfo.TwoTierTI = InfoNTier.TwoTierOptions.NoTypedInstances;

			if(rbSpecific.Checked)
				m_protocolInfo.ProtocoleType = WSProtocolType.POCO;
			else
				m_protocolInfo.ProtocoleType = WSProtocolType.Generic;

			m_protocolInfo.UseBothOnServer = cbBoth.Checked;

			// define flags to force generation
			if (m_ntierInfo.NTier == InfoNTier.NTierType.TwoTiers)
			{
				// A null flag means "do not force". Two-tier with business objects in either
				// assembly leaves both flags null, and the typed-instance step keeps its own
				// defaults; only No Business Objects forces both off.
				if(m_ntierInfo.TwoTierTI == InfoNTier.TwoTierOptions.NoTypedInstances)
				{
					bGenerateTypedInstance = false;
					bGenerateAdapterPOCO = false;
				}
			}
			else if (m_ntierInfo.NTier == InfoNTier.NTierType.ThreeTiers)
			{
				//need namespace definition in three tiers
				bGenerateNameSpace = true;

                // Example: three-tier with Generic and cbBoth unchecked forces only the namespace.
                // Choosing POCO, or ticking Both on server, also forces typed instances and POCO
                // adapters on.
                if (m_protocolInfo.UseBothOnServer || (m_protocolInfo.ProtocoleType == WSProtocolType.POCO))
				{
					bGenerateTypedInstance = true;
					bGenerateAdapterPOCO = true;
				}
			} 
            else if (m_ntierInfo.NTier == InfoNTier.NTierType.ThreeTiersEF)
            {
                bGenerateTypedInstance = false;
                bGenerateAdapterPOCO = false;
            }


			// set info
			if(ContextDictionary.ContainsKey(typeof(StepTypedInstanceInfoConfig).Name))
			{
				// The config object is looked up by the type's name, the same string StepPOCOInfo
				// passes to its base constructor.
				oStepTIinfo = ContextDictionary[typeof(StepTypedInstanceInfoConfig).Name] as StepTypedInstanceInfoConfig;
			}

			if(oStepTIinfo != null)
			{
				// These are assigned even when null, which clears any forcing left by an earlier
				// commit made with a different tier.
				oStepTIinfo.ForceGenerateTI			= bGenerateTypedInstance;
				oStepTIinfo.ForceGeneratePOCO		= bGenerateAdapterPOCO;
				oStepTIinfo.ForceSecondTierNamespace= bGenerateNameSpace;

				if (bGenerateTypedInstance != null || bGenerateAdapterPOCO != null)
				{
					if (m_dictContext.ContainsKey(ContextDicEntryName.TypedInstanceGenInfoEntry))
					{
						// Updating the shared InfoTI directly lets the forced values apply to it
						// at once. When no entry exists yet, only the config flags carry the
						// choice.
						tiInfo = (m_dictContext[ContextDicEntryName.TypedInstanceGenInfoEntry] as InfoTI);
					}

					if (tiInfo != null)
					{
						if (bGenerateTypedInstance != null)
						{
							tiInfo.GenerateTypedInstances = bGenerateTypedInstance.Value;
							// Turning typed instances off also clears POCO adapters. Every branch
							// above sets both flags together, so the POCO assignment below then
							// writes the same value.
							if (!bGenerateTypedInstance.GetValueOrDefault() &&
								bGenerateTypedInstance != null)											{ tiInfo.GeneratePOCOAdaptors	= false;}
							
						}

						if (bGenerateAdapterPOCO != null)
							tiInfo.GeneratePOCOAdaptors		= bGenerateAdapterPOCO.Value;
					}
				}
			}

			if(ContextDictionary.ContainsKey("StepEDMXInfoConfig"))
			{
				oStepEdmxInfo = ContextDictionary["StepEDMXInfoConfig"] as StepConfigBase;
				if(oStepEdmxInfo != null)
				{
					// Re-evaluated on every commit: the EDMX step is visible only for the Entity
					// Framework tier.
					oStepEdmxInfo.StepVisible = m_ntierInfo.NTier == InfoNTier.NTierType.ThreeTiersEF;
				}
			}

			return true;
		}
		#endregion Step Functions

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.rbEF = new System.Windows.Forms.RadioButton();
			this.rbTwoTier = new System.Windows.Forms.RadioButton();
			this.grpTwoTier = new System.Windows.Forms.GroupBox();
			this.rbTypeInstanceSame = new System.Windows.Forms.RadioButton();
			this.rbNoTypedInstance = new System.Windows.Forms.RadioButton();
			this.rbTypeInstanceSeparate = new System.Windows.Forms.RadioButton();
			this.rbThreeTier = new System.Windows.Forms.RadioButton();
			this.grpWebSrvGen = new System.Windows.Forms.GroupBox();
			this.cbBoth = new System.Windows.Forms.CheckBox();
			this.rbGeneric = new System.Windows.Forms.RadioButton();
			this.rbSpecific = new System.Windows.Forms.RadioButton();
			this.grpTwoTier.SuspendLayout();
			this.grpWebSrvGen.SuspendLayout();
			this.SuspendLayout();
			// 
			// rbEF
			// 
			this.rbEF.AutoSize = true;
			this.rbEF.Location = new System.Drawing.Point(19, 217);
			this.rbEF.Name = "rbEF";
			this.rbEF.Size = new System.Drawing.Size(234, 17);
			this.rbEF.TabIndex = 4;
			this.rbEF.Text = "Three-tier Application With Entity Framework";
			this.rbEF.UseVisualStyleBackColor = true;
			this.rbEF.CheckedChanged += new System.EventHandler(this.rbTiers_CheckedChanged);
			// 
			// rbTwoTier
			// 
			this.rbTwoTier.AutoSize = true;
			this.rbTwoTier.Checked = true;
			this.rbTwoTier.Location = new System.Drawing.Point(19, 18);
			this.rbTwoTier.Name = "rbTwoTier";
			this.rbTwoTier.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.rbTwoTier.Size = new System.Drawing.Size(120, 17);
			this.rbTwoTier.TabIndex = 0;
			this.rbTwoTier.TabStop = true;
			this.rbTwoTier.Text = "Two-tier Application";
			this.rbTwoTier.UseVisualStyleBackColor = true;
			this.rbTwoTier.CheckedChanged += new System.EventHandler(this.rbTiers_CheckedChanged);
			// 
			// grpTwoTier
			// 
			this.grpTwoTier.Controls.Add(this.rbTypeInstanceSame);
			this.grpTwoTier.Controls.Add(this.rbNoTypedInstance);
			this.grpTwoTier.Controls.Add(this.rbTypeInstanceSeparate);
			this.grpTwoTier.Location = new System.Drawing.Point(13, 21);
			this.grpTwoTier.Name = "grpTwoTier";
			this.grpTwoTier.Size = new System.Drawing.Size(404, 91);
			this.grpTwoTier.TabIndex = 1;
			this.grpTwoTier.TabStop = false;
			// 
			// rbTypeInstanceSame
			// 
			this.rbTypeInstanceSame.AutoSize = true;
			this.rbTypeInstanceSame.Checked = true;
			this.rbTypeInstanceSame.Location = new System.Drawing.Point(24, 19);
			this.rbTypeInstanceSame.Name = "rbTypeInstanceSame";
			this.rbTypeInstanceSame.Size = new System.Drawing.Size(191, 17);
			this.rbTypeInstanceSame.TabIndex = 0;
			this.rbTypeInstanceSame.TabStop = true;
			this.rbTypeInstanceSame.Text = "Business Objects in same assembly";
			this.rbTypeInstanceSame.UseVisualStyleBackColor = true;
			// 
			// rbNoTypedInstance
			// 
			this.rbNoTypedInstance.AutoSize = true;
			this.rbNoTypedInstance.Location = new System.Drawing.Point(24, 65);
			this.rbNoTypedInstance.Name = "rbNoTypedInstance";
			this.rbNoTypedInstance.Size = new System.Drawing.Size(123, 17);
			this.rbNoTypedInstance.TabIndex = 2;
			this.rbNoTypedInstance.Text = "No Business Objects";
			this.rbNoTypedInstance.UseVisualStyleBackColor = true;
			// 
			// rbTypeInstanceSeparate
			// 
			this.rbTypeInstanceSeparate.AutoSize = true;
			this.rbTypeInstanceSeparate.Location = new System.Drawing.Point(24, 42);
			this.rbTypeInstanceSeparate.Name = "rbTypeInstanceSeparate";
			this.rbTypeInstanceSeparate.Size = new System.Drawing.Size(207, 17);
			this.rbTypeInstanceSeparate.TabIndex = 1;
			this.rbTypeInstanceSeparate.Text = "Business Objects in separate assembly";
			this.rbTypeInstanceSeparate.UseVisualStyleBackColor = true;
			// 
			// rbThreeTier
			// 
			this.rbThreeTier.AutoSize = true;
			this.rbThreeTier.Location = new System.Drawing.Point(19, 116);
			this.rbThreeTier.Name = "rbThreeTier";
			this.rbThreeTier.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.rbThreeTier.Size = new System.Drawing.Size(127, 17);
			this.rbThreeTier.TabIndex = 2;
			this.rbThreeTier.TabStop = true;
			this.rbThreeTier.Text = "Three-tier Application";
			this.rbThreeTier.UseVisualStyleBackColor = true;
			this.rbThreeTier.CheckedChanged += new System.EventHandler(this.rbTiers_CheckedChanged);
			// 
			// grpWebSrvGen
			// 
			this.grpWebSrvGen.Controls.Add(this.cbBoth);
			this.grpWebSrvGen.Controls.Add(this.rbGeneric);
			this.grpWebSrvGen.Controls.Add(this.rbSpecific);
			this.grpWebSrvGen.Enabled = false;
			this.grpWebSrvGen.Location = new System.Drawing.Point(13, 119);
			this.grpWebSrvGen.Name = "grpWebSrvGen";
			this.grpWebSrvGen.Size = new System.Drawing.Size(404, 92);
			this.grpWebSrvGen.TabIndex = 3;
			this.grpWebSrvGen.TabStop = false;
			// 
			// cbBoth
			// 
			this.cbBoth.AutoSize = true;
			this.cbBoth.Location = new System.Drawing.Point(24, 65);
			this.cbBoth.Name = "cbBoth";
			this.cbBoth.Size = new System.Drawing.Size(123, 17);
			this.cbBoth.TabIndex = 2;
			this.cbBoth.Text = "Both (on server only)";
			this.cbBoth.UseVisualStyleBackColor = true;
			// 
			// rbGeneric
			// 
			this.rbGeneric.AutoSize = true;
			this.rbGeneric.Location = new System.Drawing.Point(24, 42);
			this.rbGeneric.Name = "rbGeneric";
			this.rbGeneric.Size = new System.Drawing.Size(62, 17);
			this.rbGeneric.TabIndex = 1;
			this.rbGeneric.Text = "Generic";
			this.rbGeneric.UseVisualStyleBackColor = true;
			// 
			// rbSpecific
			// 
			this.rbSpecific.AutoSize = true;
			this.rbSpecific.Checked = true;
			this.rbSpecific.Location = new System.Drawing.Point(24, 19);
			this.rbSpecific.Name = "rbSpecific";
			this.rbSpecific.Size = new System.Drawing.Size(102, 17);
			this.rbSpecific.TabIndex = 0;
			this.rbSpecific.TabStop = true;
			this.rbSpecific.Text = "Specific (POCO)";
			this.rbSpecific.UseVisualStyleBackColor = true;
			// 
			// StepNTiersProtocol
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.rbThreeTier);
			this.Controls.Add(this.rbEF);
			this.Controls.Add(this.rbTwoTier);
			this.Controls.Add(this.grpTwoTier);
			this.Controls.Add(this.grpWebSrvGen);
			this.Name = "StepNTiersProtocol";
			this.grpTwoTier.ResumeLayout(false);
			this.grpTwoTier.PerformLayout();
			this.grpWebSrvGen.ResumeLayout(false);
			this.grpWebSrvGen.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

	}
}
