/*
 * A wizard step where the user chooses between generating from a rowset tree or from a single
 * rowset, and then picks the tree, an optional selection buffer tree, the popup's root node, or
 * the rowset. ShowStep loads or creates the shared generation info from the context dictionary and
 * fills and restores the combos. Each control event calls UpdateControlState, which shows and
 * hides controls and then asks the engine to revalidate. CommitStep writes back only the values of
 * visible, enabled controls and rewrites the prefix of the template extension to match the chosen
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
    public partial class StepRowsetTreeSelect : StepBase
    {
        /// <summary>
        /// Held in the context dictionary, so the same instance reaches other steps and keeps
        /// earlier choices when this step is shown again.
        /// </summary>
        private InfoTransactionGeneration m_generationInfo;

        private InfoTemplate m_templateInfo;

        private Application m_app;

        /// <summary>
        /// Reuses the generation info already in the context or registers a new one. The template
        /// and application entries are only read, and ValidatePrerequesite requires both.
        /// </summary>
        private void InitGenerationInfo()
        {
            if (m_dictContext.ContainsKey(ContextDicEntryName.TransactionGenerationInfoEntry))
            {
                m_generationInfo = m_dictContext[ContextDicEntryName.TransactionGenerationInfoEntry] as InfoTransactionGeneration;
            }
            else
            {
                m_generationInfo = new InfoTransactionGeneration();
                m_dictContext.Add(ContextDicEntryName.TransactionGenerationInfoEntry, m_generationInfo);
            }

            m_templateInfo = m_dictContext[ContextDicEntryName.TemplateInfoEntry] as InfoTemplate;
            m_app = m_dictContext[ContextDicEntryName.ApplicationEntry] as Application;
        }

        /// <summary>
        /// A value not among the items clears the combo. An empty combo then fails IsReadyForNext
        /// wherever that combo is required.
        /// </summary>
        private static void SetComboSelectedItem(ComboBox cbo, string strValue)
        {
            if (cbo.Items.IndexOf(strValue) == -1)
                cbo.Text = "";
            else
                cbo.Text = strValue;
        }

        /// <summary>
        /// The mode group is hidden when the template extension is empty or contains
        /// "application_". For "application_x", InitControl checks neither radio, so isRowsetMode
        /// is false: the tree controls show and the root node row stays hidden.
        /// </summary>
        private void UpdateControlState()
        {
            bool isHidden;
            bool isRowsetMode;

            StepRowsetTreeSelectConfig config = StepConfig as StepRowsetTreeSelectConfig;
            bool isUseSBHidden = config != null && config.ListOfControlToHide.Contains(chkUseSB.Name);
            bool isSBRowsetTreeHidden = config != null && config.ListOfControlToHide.Contains(cboSBRowsetTree.Name);

            // to display the GenerationMode group box of radiobutton
            isHidden = string.IsNullOrEmpty(m_templateInfo.TemplateExtension) || m_templateInfo.TemplateExtension.Contains("application_");
            isRowsetMode = radRowset.Checked;
            ShowControl(grpGenType, !isHidden, config);

            ShowControl(lblRowsetTree, !isRowsetMode, config);
            ShowControl(cboRowsetTree, !isRowsetMode, config);

            ShowControl(lblRowset, isRowsetMode, config);
            ShowControl(cboRowset, isRowsetMode, config);

            ShowControl(chkUseSB, !isRowsetMode, config);


            ShowControl(lblSBRowsetTree, !isRowsetMode, config);
            ShowControl(cboSBRowsetTree, !isRowsetMode, config);
            // The selection buffer tree stays visible in tree mode but is enabled only while the
            // checkbox is checked.
            EnableControl(lblSBRowsetTree, chkUseSB.Checked, config);
            EnableControl(cboSBRowsetTree, chkUseSB.Checked, config);

            ShowControl(lblRootRowset, !isRowsetMode && !isHidden, config);
            ShowControl(cboRootRowset, !isRowsetMode && !isHidden, config);

            
            // Runs last, so validation sees the final visibility that IsReadyForNext reads.
            m_wizUIEngine.UpdateValidationState();
        }


        /// <summary>
        /// Pre-order, depth-first walk that adds the rowset name of every node in the subtree,
        /// parent before children.
        /// </summary>
        private void FillCboRootRowset(RowsetTreeDefNode nodeParent)
        {
            cboRootRowset.Items.Add(nodeParent.RowsetDef.Name);
            foreach (RowsetTreeDefNode nodeCurrent in nodeParent.Nodes)
            {
                FillCboRootRowset(nodeCurrent);
            }
        }

        /// <summary>
        /// Rebuilds the root node list from the tree named in cboRowsetTree, taking Nodes[0] as the
        /// root. The root's Name is selected when it matches an item; otherwise the combo is left
        /// empty.
        /// </summary>
        private void FillCboRootRowset()
        {
            cboRootRowset.Items.Clear();
            string strRowsetTreeName = cboRowsetTree.Text;
            if (!string.IsNullOrEmpty(strRowsetTreeName))
            {
                RowsetTreeDef rowsetTreeDef = m_app.RowsetTreeDefs[strRowsetTreeName];
                if (rowsetTreeDef != null)
                {
                    FillCboRootRowset(rowsetTreeDef.Nodes[0]);
                    SetComboSelectedItem(cboRootRowset, rowsetTreeDef.Nodes[0].Name);
                }
            }
        }

        /// <summary>
        /// Order matters: cboRowsetTree must be restored before FillCboRootRowset so the root list
        /// belongs to the saved tree, and StartingNodeName then replaces the default root. Setting
        /// Text or Checked can fire the handlers, so UpdateControlState may run several times here.
        /// </summary>
        private void InitControl()
        {
            cboRowsetTree.Items.Clear();
            cboSBRowsetTree.Items.Clear();

            cboRootRowset.Items.Clear();

            cboRowset.Items.Clear();





            string[] aryRowsetTreeName;
            string[] aryRowsetName = Utility.GetRowsetNameList(m_app);
            aryRowsetTreeName = Utility.GetRowsetTreeNameList(m_app);

            cboRowset.Items.AddRange(aryRowsetName);

            cboRowsetTree.Items.AddRange(aryRowsetTreeName);
            cboSBRowsetTree.Items.AddRange(aryRowsetTreeName);

            //restore the selected RowsetTree
            SetComboSelectedItem(cboRowset, m_generationInfo.RowsetName);
            SetComboSelectedItem(cboRowsetTree, m_generationInfo.TransactionRowsetTreeName);
            SetComboSelectedItem(cboSBRowsetTree, m_generationInfo.SBRowsetTreeName);


            FillCboRootRowset();
            SetComboSelectedItem(cboRootRowset, m_generationInfo.StartingNodeName);

            chkUseSB.Checked = m_generationInfo.UseSelectionBuffer;

            // restore the GenerationMode
            if (!string.IsNullOrEmpty(m_templateInfo.TemplateExtension))
            {
                // If the extension contains neither prefix, neither radio is checked.
                if (m_templateInfo.TemplateExtension.Contains("rowsettree_"))
                {
                    radRowsetTree.Checked = true;
                }
                else if (m_templateInfo.TemplateExtension.Contains("rowset_"))
                {
                    radRowset.Checked = true;
                }
            }
            UpdateControlState();
        }

        /// <summary>
        /// Lets derived steps supply their own config type.
        /// </summary>
        protected StepRowsetTreeSelect(Type typeConfig) :
            base(typeConfig)
        {
            InitializeComponent();
        }

        public StepRowsetTreeSelect() :
            base("StepRowsetTreeSelectConfig")
        {
            InitializeComponent();
        }

        public override bool ValidatePrerequesite(out string strError)
        {
            return m_wizUIEngine.ValidatePrerequesite(
                new string[] { 
                    ContextDicEntryName.ApplicationEntry, 
                    ContextDicEntryName.TemplateInfoEntry },
                new Type[] { 
                    typeof(Application), 
                    typeof(InfoTemplate) },
                out strError);
        }

        public override string Header
        {
            get { return Translations.RSTSelect_Header; }
        }

        public override string Description
        {
            get { return Translations.RSTSelect_Description; }
        }

        public override string[] DefaultTranslation
        {
            // Line endings are normalized before splitting, so no entry keeps a trailing carriage
            // return.
            get { return Translations.RSTSelect_Controls.Replace("\r\n", "\n").Split(new char[] { '\n' }); }
        }


        /// <summary>
        /// In tree mode the selection buffer tree must differ from the main tree. For example, tree
        /// "A" with the buffer checked and buffer tree "A" is not ready. A root node is required
        /// only when radRowsetTree is checked and the root combo is visible, so with neither radio
        /// checked it is not needed.
        /// </summary>
        public override bool IsReadyForNext
        {
            get 
            {
                if (radRowset.Checked)
                    return cboRowset.Text != string.Empty;

                bool isTreeReady = (!chkUseSB.Checked || cboSBRowsetTree.Text != cboRowsetTree.Text)
                    && (!cboRowsetTree.Visible || cboRowsetTree.Text != string.Empty)
                    && (!chkUseSB.Visible || !chkUseSB.Checked || cboSBRowsetTree.Text != string.Empty);

                if (radRowsetTree.Checked)
                    return isTreeReady && (!cboRootRowset.Visible || cboRootRowset.Text != string.Empty);

                return isTreeReady;
            }
        }

        /// <summary>
        /// InitGenerationInfo must run first because InitControl reads m_generationInfo,
        /// m_templateInfo and m_app.
        /// </summary>
        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);
            InitGenerationInfo();
            InitControl();
        }

        /// <summary>
        /// Hidden or disabled controls store empty strings, so values from the mode not in use are
        /// not carried forward. UseSelectionBuffer is left unchanged when the config hides
        /// chkUseSB.
        /// </summary>
        public override bool CommitStep(bool bFoward)
        {
            StepRowsetTreeSelectConfig config = StepConfig as StepRowsetTreeSelectConfig;
            bool isUseSBHidden = config != null && config.ListOfControlToHide.Contains(chkUseSB.Name);
            if (!isUseSBHidden)
            {
                m_generationInfo.UseSelectionBuffer = (chkUseSB.Visible && chkUseSB.Enabled) ? chkUseSB.Checked : false;
            }

            m_generationInfo.TransactionRowsetTreeName = (cboRowsetTree.Visible && cboRowsetTree.Enabled) ? cboRowsetTree.Text : string.Empty;
            m_generationInfo.SBRowsetTreeName = (cboSBRowsetTree.Visible && cboSBRowsetTree.Enabled) ? cboSBRowsetTree.Text : string.Empty;
            m_generationInfo.StartingNodeName = (cboRootRowset.Visible && cboRootRowset.Enabled) ? cboRootRowset.Text : string.Empty;

            m_generationInfo.RowsetName = (cboRowset.Visible && cboRowset.Enabled) ? cboRowset.Text : string.Empty;

            // save GenerationMode
            if (!string.IsNullOrEmpty(m_templateInfo.TemplateExtension))
            {
                if (radRowsetTree.Checked)
                {
                    // "rowset_x" becomes "rowsettree_x". An existing "rowsettree_x" is left alone,
                    // because "rowset_" does not occur inside "rowsettree_".
                    m_templateInfo.TemplateExtension = m_templateInfo.TemplateExtension.Replace("application_", "rowsettree_").Replace("rowset_", "rowsettree_");
                }
                else if (radRowset.Checked)
                {
                    // "rowsettree_x" and "application_x" both become "rowset_x".
                    m_templateInfo.TemplateExtension = m_templateInfo.TemplateExtension.Replace("application_", "rowset_").Replace("rowsettree_", "rowset_");
                }
            }


            // The result reflects the controls, not the values just saved.
            return IsReadyForNext;
        }

        private void radGenerationMode_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControlState();
        }

        private void chkUseSB_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControlState();
        }


        private void cbo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControlState();
        }

        /// <summary>
        /// The root list depends on the chosen tree, so it is refilled before the state update and
        /// validation.
        /// </summary>
        private void cboRowsetTree_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillCboRootRowset();
            UpdateControlState();
        }


    }
}
