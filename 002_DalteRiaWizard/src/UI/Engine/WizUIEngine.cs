/*
 * Windows Forms wizard dialog that shows an ordered array of step controls one at a time in the
 * main panel, each treated as an IWizUIStep. The constructor gives every step a reference to this
 * engine and to the shared context dictionary, sets up control-text translation, and then moves to
 * the first step. Next and Back run SelectNextStep and SelectPreviousStep. These commit the
 * current step, then show the following steps one by one, committing invisible steps on the way,
 * until a visible one is reached. ShowStep checks the step's prerequisites, swaps the panel
 * content, and refreshes the header, the button visibility and the button enabled state.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using EnvDTE;

using Microsoft.VisualStudio.TemplateWizard;

namespace DalteRia.Wizard.UI.Engine {
    public class WizUIEngine : Form, IWizUIEngine {
        UserControl[] m_arrSteps;
        ContextDictionary m_dictContext;
        /// <summary>
        /// Index into m_arrSteps of the displayed step, or -1 before any step is shown; ShowStep
        /// sets it together with m_curStep.
        /// </summary>
        int m_iCurStepIndex;
        IWizUIStep m_curStep;
        /// <summary>
        /// Stays null in design mode, which is why Translate and OnUICultureChanged check it first.
        /// </summary>
        protected Toolkit.WF.ControlTextTranslator m_translator;
        private EnvDTE.Project m_project;

        private PictureBox picLogo;
        private GroupBox grpBar;
        private Panel pnlButtons;
        private Button butCancel;
        private Button butNext;
        private Button butBack;
        private Button butFinish;
        private Panel pnlLogo;
        private Panel panelHeader;
        private Label lblDescription;
        private Label lblHeader;
        private Panel panelMain;

        private IContainer components = null;

        public WizUIEngine() {
            InitializeComponent();
        }
        public WizUIEngine(UserControl[] arrSteps, ContextDictionary dictContext
            , EnvDTE.Project project, string[] arrTranslation)
            : this() {
            m_arrSteps = arrSteps;
            m_dictContext = dictContext;
            m_project = project;

            // The foreach casts each UserControl to IWizUIStep, so every element must implement
            // that interface or an InvalidCastException is thrown here.
            foreach (IWizUIStep ctl in m_arrSteps) {
                ctl.WizUIEngine = this;
                ctl.ContextDictionary = m_dictContext;
            }

            // With -1 and a null current step, SelectNextStep skips the commit and starts scanning
            // at index 0.
            this.m_iCurStepIndex = -1;
            this.m_curStep = null;

            if (!DesignMode) {
                m_translator = new Toolkit.WF.ControlTextTranslator(GetDefaultTranslation());
                //if the user have provided a translation dictionary, merge it with the default dictionary
                if (arrTranslation != null) {
                    m_translator.MergeDictionary(arrTranslation, true);
                }
            }

            // Lands on the first visible step, committing any invisible steps before it; a failure
            // surfaces from the constructor as WizardCancelledException.
            SelectNextStep();
        }
        public WizUIEngine(UserControl[] arrSteps, ContextDictionary dictContext
            , EnvDTE.Project project)
            : this(arrSteps, dictContext, project, null) {
        }

        public int CurrentStep {
            get { return this.m_iCurStepIndex; }
        }
        public int StepCount {
            get { return this.m_arrSteps.Length; }
        }
        public Dictionary<string, object> ContextDictionary {
            get { return m_dictContext; }
        }

        protected string[] GetDefaultTranslation() {
            // Line endings are normalised to LF before splitting, so each resource line becomes
            // one entry; empty lines are kept because StringSplitOptions.None is used.
            return Translations.Wizard_Controls.Replace("\r\n", "\n").Split(new string[] { "\n" }, StringSplitOptions.None); ;
        }

        /// <summary>
        /// Both outputs stay -1 when no step is visible. For example, visibility [false, true,
        /// false, true, false] gives first 1 and last 3.
        /// </summary>
        private void GetFirstAndLastVisibleStep(out int iFirstStep, out int iLastStep) {
            iFirstStep = -1;
            iLastStep = -1;
            for (int i = 0; i < m_arrSteps.Length; ++i) {
                IWizUIStep ws = m_arrSteps[i] as IWizUIStep;

                if (ws.IsVisibleStep) {
                    if (iFirstStep == -1) {
                        iFirstStep = i;
                    }
                    iLastStep = i;
                }
            }
        }
        private void UpdateButtonState() {
            int iStart, iEnd;
            GetFirstAndLastVisibleStep(out iStart, out iEnd);

            // With first 1 and last 3, index 1 disables Back, and index 3 hides Next and shows
            // Finish, which sits at the same location.
            this.butBack.Enabled = m_iCurStepIndex > iStart;
            this.butNext.Visible = m_iCurStepIndex < iEnd;
            this.butFinish.Visible = !this.butNext.Visible;
        }

        private void ShowStep(int iStepIndex, bool bFoward) {
            try {
                IWizUIStep ctStep = m_arrSteps[iStepIndex] as IWizUIStep;

                SetHeaderState(ctStep);

                string strError;
                // A prerequisite failure throws before the panel is touched, so the old step stays
                // displayed, although SetHeaderState has already shown the new step's header.
                if (!ctStep.ValidatePrerequesite(out strError)) {
                    throw new Exception(strError);
                }

                this.panelMain.Controls.Clear();
                m_arrSteps[iStepIndex].Dock = DockStyle.Fill;
                this.panelMain.Controls.Add(m_arrSteps[iStepIndex]);
                this.m_curStep = ctStep;
                this.m_iCurStepIndex = iStepIndex;
                // The index and current step are assigned before the step's own ShowStep runs and
                // before the validation and button refresh below read them.
                ctStep.ShowStep(bFoward);
                // The dialog grows where a visible step's fields, scaled to its font, reach past the panel.
                if (ctStep.IsVisibleStep) {
                    Rectangle rcFields = Rectangle.Empty;
                    foreach (Control ctl in m_arrSteps[iStepIndex].Controls)
                        rcFields = Rectangle.Union(rcFields, ctl.Bounds);
                    // The union starts from Rectangle.Empty at the origin, so it measures from
                    // 0,0. With a 480x250 panel and fields reaching right 520 and bottom 240, the
                    // client size grows by 40x0. It never shrinks.
                    this.ClientSize += new Size(Math.Max(0, rcFields.Right - panelMain.Width), Math.Max(0, rcFields.Bottom - panelMain.Height));
                }
                UpdateValidationState();
                UpdateButtonState();
            } catch (Exception ex) {
                Logger.LogMessage(ex.Message);
                // Every failure, including an unmet prerequisite, reaches the caller as
                // WizardCancelledException after its message is logged.
                throw new WizardCancelledException("Inner exception occurs", ex);
            }
        }

        private void SetHeaderState(IWizUIStep stepNew) {
            string strHeader = stepNew.Header;
            string strDescription = stepNew.Description;

            bool hasHeader = !String.IsNullOrEmpty(strHeader);
            bool hasDescription = !String.IsNullOrEmpty(strDescription);

            // The header panel is shown when either the header or the description is non-empty.
            this.panelHeader.Visible = hasHeader ? true : hasDescription;

            this.lblHeader.Text = hasHeader ? strHeader : "";
            this.lblDescription.Text = hasDescription ? strDescription : "";
        }
        /// <summary>
        /// Each key must exist in the context, and a non-null value must be an instance of the type
        /// at the same index; null values pass. For keys ["a","b"] with "a" absent and "b" null,
        /// the result is false with one message. Errors are joined with CRLF, giving an empty
        /// string when all checks pass.
        /// </summary>
        public bool ValidatePrerequesite(string[] arrKey, Type[] arrTypes, out string strError) {
            bool retVal = true;
            List<string> lstError = new List<string>();
            if (arrKey.Length != arrTypes.Length) {
                throw new ArgumentException("arrContextKey must be the same length as arrTypes");
            }

            int iLen = arrKey.Length;
            for (int i = 0; i < iLen; ++i) {
                string strKey = arrKey[i];
                Type pType = arrTypes[i];

                if (m_dictContext.ContainsKey(strKey)) {
                    object objEntry = m_dictContext[strKey];
                    if (objEntry != null) {
                        if (!pType.IsInstanceOfType(objEntry)) {
                            lstError.Add("The key entry is not of type " + pType.ToString());
                            retVal = false;
                        }
                    }
                } else {
                    lstError.Add("The key '" + strKey + "' must be defined in the context");
                    retVal = false;
                }
            }
            strError = String.Join("\r\n", lstError.ToArray());
            return retVal;
        }
        public void UpdateValidationState() {
            // Next and Finish are enabled together, and only while a step is shown and reports
            // that it is ready.
            bool bReady = m_curStep != null && m_curStep.IsReadyForNext;

            this.butNext.Enabled = bReady;
            this.butFinish.Enabled = bReady;
        }
        private void DisposeSteps() {
            this.panelMain.Controls.Clear();
            foreach (Control ctrl in m_arrSteps) {
                ctrl.Dispose();
            }
        }

        public SelectStepStatus SelectNextStep() {
            SelectStepStatus retVal;

            //CommitStep must be called before set m_iCurStep to the next step.
            if (m_curStep == null || m_curStep.CommitStep(true)) {
                retVal = SelectStepStatus.NoMoreStep;
                int iSaveCurStep = this.m_iCurStepIndex;
                // The loop stops at the first visible step. Each invisible step is shown and then
                // committed forward, and if that commit fails the saved step is redisplayed.
                // NoMoreStep remains when no later visible step exists.
                for (int i = this.m_iCurStepIndex + 1; i < m_arrSteps.Length && retVal == SelectStepStatus.NoMoreStep; ++i) {
                    IWizUIStep ws = m_arrSteps[i] as IWizUIStep;
                    this.ShowStep(i, true);
                    if (ws.IsVisibleStep) {
                        retVal = SelectStepStatus.NoError;
                    } else {
                        if (!ws.CommitStep(true)) {
                            //Set back to previous step...
                            this.ShowStep(iSaveCurStep, true);
                            retVal = SelectStepStatus.CannotCommitCurrentStep;
                        }
                    }
                }
            } else {
                retVal = SelectStepStatus.CannotCommitCurrentStep;
            }

            return retVal;
        }
        public SelectStepStatus SelectPreviousStep() {
            // The backward commit's result is ignored, and this requires a step to be currently
            // shown.
            this.m_curStep.CommitStep(false);
            SelectStepStatus retVal = SelectStepStatus.NoMoreStep;

            // Walks backward, showing each step with bFoward false and committing invisible ones
            // with false, until a visible step is found; NoMoreStep if none precedes.
            for (int i = this.m_iCurStepIndex - 1; i >= 0 && retVal == SelectStepStatus.NoMoreStep; --i) {
                IWizUIStep ws = m_arrSteps[i] as IWizUIStep;
                this.ShowStep(i, false);

                if (ws.IsVisibleStep) {
                    retVal = SelectStepStatus.NoError;
                } else {
                    ws.CommitStep(false);
                }
            }
            return retVal;
        }

        #region Event handler...
        private void butCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }
        private void butNextFinish_Click(object sender, EventArgs e) {
            SelectStepStatus sel = SelectNextStep();
            // NoMoreStep means the current step committed and no visible step follows, so this
            // click is a Finish. Holding exactly Ctrl+Shift saves the context to the project and
            // keeps the dialog open instead of closing with OK.
            if (sel == SelectStepStatus.NoMoreStep) {
                if (Control.ModifierKeys == (Keys.Control | Keys.Shift)) {
                    m_dictContext.SaveToFile(m_project);
                } else {
                    this.DialogResult = DialogResult.OK;
                }
            }
        }
        private void butBack_Click(object sender, EventArgs e) {
            SelectPreviousStep();
        }
        #endregion

        #region Initialization Code...
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Runs after the form closes: the panel is cleared so the shown step is detached, then
            // every step control is disposed, so the steps cannot be shown again.
            DisposeSteps();
        }
        #endregion

        #region Translation support for strings within controls...
        protected virtual void Translate() {
            if (m_translator != null) {
                m_translator.TranslateControl(this);
            }
        }
        public void OnUICultureChanged() {
            if (m_translator != null) {
                // Merges the default dictionary again and retranslates every control on the form.
                m_translator.MergeDictionary(GetDefaultTranslation(), true);
                Translate();
            }
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Translation happens at load, after the constructor has merged any caller-supplied
            // dictionary.
            Translate();
        }
        #endregion


        protected override void Dispose(bool disposing) {
            // Only designer components are released here; the step controls are disposed in
            // OnClosed.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizUIEngine));
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.grpBar = new System.Windows.Forms.GroupBox();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.butCancel = new System.Windows.Forms.Button();
            this.butNext = new System.Windows.Forms.Button();
            this.butBack = new System.Windows.Forms.Button();
            this.butFinish = new System.Windows.Forms.Button();
            this.pnlLogo = new System.Windows.Forms.Panel();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblHeader = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.pnlLogo.SuspendLayout();
            this.panelHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("picLogo.BackgroundImage")));
            this.picLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.picLogo.Dock = System.Windows.Forms.DockStyle.Left;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(138, 320);
            this.picLogo.TabIndex = 8;
            this.picLogo.TabStop = false;
            // 
            // grpBar
            // 
            this.grpBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpBar.Location = new System.Drawing.Point(0, 0);
            this.grpBar.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.grpBar.Name = "grpBar";
            this.grpBar.Size = new System.Drawing.Size(618, 4);
            this.grpBar.TabIndex = 0;
            this.grpBar.TabStop = false;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.grpBar);
            this.pnlButtons.Controls.Add(this.butCancel);
            this.pnlButtons.Controls.Add(this.butNext);
            this.pnlButtons.Controls.Add(this.butBack);
            this.pnlButtons.Controls.Add(this.butFinish);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 320);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(618, 46);
            this.pnlButtons.TabIndex = 2;
            // 
            // butCancel
            // 
            this.butCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.butCancel.BackColor = System.Drawing.SystemColors.Control;
            this.butCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butCancel.Location = new System.Drawing.Point(526, 12);
            this.butCancel.Name = "butCancel";
            this.butCancel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butCancel.Size = new System.Drawing.Size(80, 23);
            this.butCancel.TabIndex = 3;
            this.butCancel.Tag = "104";
            this.butCancel.Text = "&Cancel";
            this.butCancel.UseVisualStyleBackColor = false;
            // 
            // butNext
            // 
            this.butNext.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.butNext.BackColor = System.Drawing.SystemColors.Control;
            this.butNext.Cursor = System.Windows.Forms.Cursors.Default;
            this.butNext.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butNext.Location = new System.Drawing.Point(435, 12);
            this.butNext.Name = "butNext";
            this.butNext.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butNext.Size = new System.Drawing.Size(80, 23);
            this.butNext.TabIndex = 2;
            this.butNext.Tag = "103";
            this.butNext.Text = "&Next >";
            this.butNext.UseVisualStyleBackColor = false;
            this.butNext.Click += new System.EventHandler(this.butNextFinish_Click);
            // 
            // butBack
            // 
            this.butBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.butBack.BackColor = System.Drawing.SystemColors.Control;
            this.butBack.Cursor = System.Windows.Forms.Cursors.Default;
            this.butBack.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butBack.Location = new System.Drawing.Point(353, 12);
            this.butBack.Name = "butBack";
            this.butBack.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butBack.Size = new System.Drawing.Size(80, 23);
            this.butBack.TabIndex = 1;
            this.butBack.Tag = "102";
            this.butBack.Text = "< &Back";
            this.butBack.UseVisualStyleBackColor = false;
            this.butBack.Click += new System.EventHandler(this.butBack_Click);
            // 
            // butFinish
            // 
            this.butFinish.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.butFinish.BackColor = System.Drawing.SystemColors.Control;
            this.butFinish.Cursor = System.Windows.Forms.Cursors.Default;
            this.butFinish.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butFinish.Location = new System.Drawing.Point(435, 12);
            this.butFinish.Name = "butFinish";
            this.butFinish.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butFinish.Size = new System.Drawing.Size(80, 23);
            this.butFinish.TabIndex = 11;
            this.butFinish.Tag = "103";
            this.butFinish.Text = "&Finish";
            this.butFinish.UseVisualStyleBackColor = false;
            this.butFinish.Visible = false;
            this.butFinish.Click += new System.EventHandler(this.butNextFinish_Click);
            // 
            // pnlLogo
            // 
            this.pnlLogo.Controls.Add(this.picLogo);
            this.pnlLogo.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLogo.Location = new System.Drawing.Point(0, 0);
            this.pnlLogo.Name = "pnlLogo";
            this.pnlLogo.Size = new System.Drawing.Size(138, 320);
            this.pnlLogo.TabIndex = 0;
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.lblDescription);
            this.panelHeader.Controls.Add(this.lblHeader);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(138, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(480, 70);
            this.panelHeader.TabIndex = 4;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(38, 36);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(413, 30);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "This is a description of the step... add a descriptive text here. to explain what the step does!";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(9, 7);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(92, 19);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "Step header";
            // 
            // panelMain
            // 
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(138, 70);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(480, 250);
            this.panelMain.TabIndex = 5;
            // 
            // WizUIEngine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(618, 366);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.pnlLogo);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizUIEngine";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rep++ Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.pnlLogo.ResumeLayout(false);
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
