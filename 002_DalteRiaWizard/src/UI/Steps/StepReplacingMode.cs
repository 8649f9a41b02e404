/*
 * Lets the user choose how generation treats files that already exist, stored as an
 * Info.ReplacingMode under ReplacingModeEntry in the shared context. ShowStep reads the stored
 * mode into the radio buttons, seeding AskBeforeReplace on first display, and CommitStep writes
 * the checked choice back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalteRia.Wizard.Generator;
using Info = DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
	public class StepReplacingMode : StepBase
	{
		private RadioButton radNotReplace;
		private RadioButton radAsk;
		private RadioButton radReplace;
		private Label lblFinish;

		public StepReplacingMode()
			: base("StepReplacingModeConfig")
		{
			InitializeComponent();
		}

		protected StepReplacingMode(Type typeConfig)
			: base(typeConfig)
		{
			InitializeComponent();
		}

		private void InitControl()
		{
			Info.ReplacingMode replacingMode;
			if (m_dictContext.ContainsKey(Info.ContextDicEntryName.ReplacingModeEntry))
				replacingMode = (Info.ReplacingMode)m_dictContext[Info.ContextDicEntryName.ReplacingModeEntry];
			else
			{
				replacingMode = Info.ReplacingMode.AskBeforeReplace;
				// Storing the default makes the entry exist from the first display, even before
				// any commit.
				m_dictContext.Add(Info.ContextDicEntryName.ReplacingModeEntry, replacingMode);
			}
			// A mode outside the three cases leaves the buttons as they are, which is radAsk from
			// the designer on first display.
			switch (replacingMode)
			{
				case Info.ReplacingMode.AskBeforeReplace:
					radAsk.Checked = true;
					break;

				case Info.ReplacingMode.ReplaceWithoutPrompt:
					radReplace.Checked = true;
					break;

				case Info.ReplacingMode.NoReplace:
					radNotReplace.Checked = true;
					break;
			}
		}

		#region impl StepBase
		public override string Header
		{
			get { return Translations.Replacement_Header; }
		}

		public override string Description
		{
			get { return Translations.Replacement_Description; }
		}

		public override string[] DefaultTranslation
		{
			get { return Translations.Replacement_Controls.Replace("\r\n", "\n").Split('\n'); }
		}

		public override void ShowStep(bool bFoward)
		{
			base.ShowStep(bFoward);
			InitControl();
		}

		public override bool CommitStep(bool bFoward)
		{
			Info.ReplacingMode mode;
			// radReplace is checked first and radNotReplace second. Anything else, including no
			// button checked, gives AskBeforeReplace.
			if (radReplace.Checked)
				mode = Info.ReplacingMode.ReplaceWithoutPrompt;
			else if (radNotReplace.Checked)
				mode = Info.ReplacingMode.NoReplace;
			else
				mode = Info.ReplacingMode.AskBeforeReplace;
			m_dictContext[Info.ContextDicEntryName.ReplacingModeEntry] = mode;

			// Always accepts, in either direction, because any radio state maps to a valid mode.
			return true;
		}
		#endregion

		#region initialization
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.radNotReplace = new System.Windows.Forms.RadioButton();
			this.radAsk = new System.Windows.Forms.RadioButton();
			this.radReplace = new System.Windows.Forms.RadioButton();
			this.lblFinish = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// radNotReplace
			// 
			this.radNotReplace.Location = new System.Drawing.Point(17, 65);
			this.radNotReplace.Name = "radNotReplace";
			this.radNotReplace.Size = new System.Drawing.Size(419, 24);
			this.radNotReplace.TabIndex = 7;
			this.radNotReplace.Text = "Don\'t replace existing files";
			// 
			// radAsk
			// 
			this.radAsk.Checked = true;
			this.radAsk.Location = new System.Drawing.Point(17, 17);
			this.radAsk.Name = "radAsk";
			this.radAsk.Size = new System.Drawing.Size(419, 24);
			this.radAsk.TabIndex = 6;
			this.radAsk.TabStop = true;
			this.radAsk.Text = "Ask before replacing an existing file";
			// 
			// radReplace
			// 
			this.radReplace.Location = new System.Drawing.Point(17, 41);
			this.radReplace.Name = "radReplace";
			this.radReplace.Size = new System.Drawing.Size(419, 24);
			this.radReplace.TabIndex = 5;
			this.radReplace.Text = "Replace exisiting files without asking";
			// 
			// lblFinish
			// 
			this.lblFinish.Location = new System.Drawing.Point(17, 161);
			this.lblFinish.Name = "lblFinish";
			this.lblFinish.Size = new System.Drawing.Size(419, 24);
			this.lblFinish.TabIndex = 4;
			this.lblFinish.Text = "Press Finish to Generate WPF Forms";
			// 
			// StepReplacingMode
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.radNotReplace);
			this.Controls.Add(this.radAsk);
			this.Controls.Add(this.radReplace);
			this.Controls.Add(this.lblFinish);
			this.Name = "StepReplacingMode";
			this.ResumeLayout(false);

		} 
		#endregion
	}
}
