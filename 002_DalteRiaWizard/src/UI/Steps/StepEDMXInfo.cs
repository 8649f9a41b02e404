/*
 * Lets the user pick an assembly (.dll or .exe), a model listed from its resources, and a type
 * from it matched to the current transaction rowset tree, then reports how that type differs from
 * the tree. The choices cascade: loading an assembly fills the model list and selects the first
 * model, a model selection loads its settings and fills the type list, and a type selection runs
 * the comparison and fills the result box. The choices live in an InfoEDMX object shared through
 * the context dictionary. InitInfo, run from ShowStep, must set it before any comparison, and
 * CommitStep writes the final choices back into it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.UI.Engine;
using Microsoft.Win32;
using DalteRia.Toolkit.Remoting.Edmx;
using DalteRia.Wizard.Generator.Helper;
using System.Reflection;

namespace DalteRia.Wizard.UI.Steps
{
    public class StepEDMXInfo : StepBase
    {
        /// <summary>
        /// Registry key and value name under which the folder of the last chosen assembly is
        /// stored, so the browse dialog can reopen there.
        /// </summary>
        const string REGKEY_EDMX = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\Wizard\EDMX";
        const string REGKEY_LASTASSEMBLYPATH = "LastAssemblyPath";

        /// <summary>
        /// Step state shared with other steps through the context dictionary; InitInfo fetches or
        /// creates it and CommitStep fills it.
        /// </summary>
        InfoEDMX        m_edmxInfo;
        InfoTransactionGeneration m_generationInfo;
        /// <summary>
        /// Assembly from the last successful browse or restore; model and type lookups read it, so
        /// they find nothing until it is set.
        /// </summary>
        Assembly        m_assem;
        /// <summary>
        /// Settings for the selected model, set by LoadTypesFromModel and reused by LoadEDMXResult,
        /// so a type is only compared after its model has loaded.
        /// </summary>
        ModelSetting    m_model;
        /// <summary>
        /// Application object from the context; its rowset tree definitions are looked up by the
        /// stored tree name.
        /// </summary>
        Application     m_app;

        /// <summary>
        /// Nodes from the last comparison, shown by the Details dialog; the constructor starts it
        /// as an empty list rather than null.
        /// </summary>
        List<InfoNodeEDMX>  m_nodePOCOs;

        public StepEDMXInfo()
            : base ("StepEDMXInfoConfig")
        {
            m_nodePOCOs = new List<InfoNodeEDMX>(10);
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the result text for the selected type: the comparison returns the differing
        /// nodes plus three counts, and the counts pick the message. With no type selected the box
        /// is only cleared and the Details button keeps its state; an empty node list leaves the
        /// box empty and disables Details.
        /// </summary>
        private void LoadEDMXResult()
        {
            PocoTypeItem    pociType;
            RowsetTreeDef   rowsetTreeDef;
            string          strReport;
            int             nCriticalNode;
            int             nMinorNode;
            int             nCriticalField;
            bool            bDetailEnabled = false;
         
            strReport       = string.Empty;
            rowsetTreeDef   = m_app.RowsetTreeDefs[m_edmxInfo.TransRowsetTreeDefName];
            editResult.Clear();

            if (lstType.SelectedIndex != -1)
            {
                pociType = lstType.SelectedItem as PocoTypeItem;
                if (pociType != null)
                {
                    // Replaces the list the Details dialog shows; the three counts are outputs of
                    // the same comparison.
                    m_nodePOCOs = HelperEDMX.GetDiffWithModel(pociType.TypePoco, rowsetTreeDef, m_model, out nCriticalNode, out nMinorNode, out nCriticalField);
                    if (m_nodePOCOs.Count != 0)
                    {
                        if(nCriticalNode == 0 && nMinorNode == 0 && nCriticalField == 0)
                        {
                            strReport = Translator.GetItemText("txtNoProblemDetected");
                        }
                        else
                        {
                            // Example: 2 critical nodes, 0 critical fields and 1 minor node give
                            // the critical header, the node-count text with 2, a line break, then
                            // the minor text with 1.
                            if (nCriticalNode > 0 || nCriticalField > 0)
                            {
                                strReport += Translator.GetItemText("txtCriticalDetected");
                                if (nCriticalNode > 0)
                                    strReport += string.Format(Translator.GetItemText("txtCriticalDetectedNodeWithoutProp"), nCriticalNode);
                                if (nCriticalField > 0)
                                    strReport += string.Format(Translator.GetItemText("txtCriticalDetectedFldWithoutProp"), nCriticalField);
                                strReport += "\r\n";
                            }
                            if (nMinorNode > 0)
                                strReport += string.Format(Translator.GetItemText("txtMinorDetected"), nMinorNode);
                        }
                        // Details is enabled whenever nodes came back, even when no problem was
                        // found.
                        bDetailEnabled = true;
                    }
                    editResult.Text = strReport;
                    btnDetails.Enabled = bDetailEnabled;
                }
            }
        }

        /// <summary>
        /// Loads the assembly at the given path and lists its models. Returns false for an empty or
        /// missing path, or when anything inside throws, including the selection handlers that
        /// setting SelectedIndex triggers. Returns true even when no model is found, leaving both
        /// lists empty.
        /// </summary>
        private bool LoadModelListFromAssembly(string strAssemblyFileName)
        {
            List<string>    listModelNames;
            bool            bSuccess = false;

            listModelNames = null;
            if (!string.IsNullOrEmpty(strAssemblyFileName) && File.Exists(strAssemblyFileName))
            {
                try
                {
                    // Assembly.LoadFrom throws on a bad file, so the catch below yields false and
                    // the previous lists and path stay shown.
                    m_assem = Assembly.LoadFrom(strAssemblyFileName);
                    if (m_assem != null)
                    {
                        btnDetails.Enabled = false;
                        listModelNames = ModelFinder.BuildModelListFromResource(m_assem);
                        editAssemblyName.Text = strAssemblyFileName;

                        // Puts the caret at the end so a long path shows its file name in the
                        // read-only box.
                        editAssemblyName.Select(strAssemblyFileName.Length, 0);
                        toolTip.SetToolTip(editAssemblyName, strAssemblyFileName);

                        // Clearing the dependent lists first keeps a type or result from the old
                        // assembly from staying on screen.
                        lstModels.Items.Clear();
                        lstType.Items.Clear();
                        editResult.Clear();
                        if (listModelNames != null && listModelNames.Count != 0)
                        {
                            lstModels.Items.AddRange(listModelNames.ToArray());
                            // Selecting the first model fires lstModels_SelectedIndexChanged,
                            // which fills the type list and, through its own selection, the result
                            // box.
                            lstModels.SelectedIndex = 0;
                        }
                    }
                    bSuccess = true;
                }
                catch
                {
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Stores the folder of the path in the box, not the file; when the last load threw before
        /// the box was updated, this is the folder of the previous assembly.
        /// </summary>
        void SaveLastPathToRegistry()
        {
            string          strAssemblyFileName;
            string          strPath;

            strAssemblyFileName = editAssemblyName.Text;
            if (!string.IsNullOrEmpty(strAssemblyFileName))
            {
                strPath = Path.GetDirectoryName(strAssemblyFileName);
                Utility.SetRegistryKeyValue(REGKEY_EDMX, REGKEY_LASTASSEMBLYPATH, strPath);
            }
        }

        void LoadLastPathFromRegistry()
        {
            string strPath = Utility.GetRegistryKeyValue(REGKEY_EDMX, REGKEY_LASTASSEMBLYPATH);
            // A folder that no longer exists is ignored, leaving the dialog's initial folder
            // unchanged.
            if (!string.IsNullOrEmpty(strPath) && Directory.Exists(strPath))
            {
                openFileDlgAssem.InitialDirectory = strPath;
            }
        }

        /// <summary>
        /// Order matters: the stored folder is applied before the dialog opens, and validation is
        /// refreshed after the load whether it worked or not.
        /// </summary>
        private void btnBrowseAssembly_Click(object sender, EventArgs e)
        {
            LoadLastPathFromRegistry();
            if (openFileDlgAssem.ShowDialog(this) == DialogResult.OK)
            {
                string strAssemblyFileName = openFileDlgAssem.FileName;
                if (!LoadModelListFromAssembly(strAssemblyFileName))
                {
                    MessageBox.Show(string.Format(Translator.GetItemText("txtUnableToLoadAssembly"), strAssemblyFileName));
                }
                m_wizUIEngine.UpdateValidationState();
                SaveLastPathToRegistry();
            }
        }

        /// <summary>
        /// Loads the named model's settings from the assembly and finds the types that match the
        /// current transaction tree. Needs a stored tree name that exists in the application, a
        /// loaded assembly and a model name, or it returns false with a null list. Sets m_model as
        /// a side effect, and succeeds with an empty list when no type matches.
        /// </summary>
        private bool LoadTypesFromModel(string strModelName, out List<System.Type> listTypePoco)
        {
            RowsetTreeDef   rowsetTreeDef;
            bool            bSuccess = false;

            listTypePoco = null;
            if (!string.IsNullOrEmpty(m_edmxInfo.TransRowsetTreeDefName))
            {
                rowsetTreeDef = m_app.RowsetTreeDefs[m_edmxInfo.TransRowsetTreeDefName];
                if(rowsetTreeDef != null && m_assem != null && !string.IsNullOrEmpty(strModelName))
                {
                    m_model = ModelFinder.LoadModelSettingFromEdmxResource(m_assem, strModelName);
                    if (m_model != null)
                    {
                        listTypePoco = ModelFinder.FindTypesForRowsetTree(m_assem, rowsetTreeDef, m_model);
                        bSuccess = true;
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Refills the type list for the chosen model; selecting the first type then runs the
        /// comparison through lstTypes_SelectedIndexChanged.
        /// </summary>
        private void lstModels_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<System.Type> listPOCOTypes;


            if (lstModels.SelectedIndex != -1)
            {
                lstType.Items.Clear();

                string strModelName = lstModels.SelectedItem.ToString();
                if (LoadTypesFromModel(strModelName, out listPOCOTypes))
                {
                    foreach (Type tPOCO in listPOCOTypes)
                    {
                        lstType.Items.Add(new PocoTypeItem(tPOCO));
                    }
                    if (listPOCOTypes.Count > 0)
                        lstType.SelectedIndex = 0;
                }
                else
                {
                    Logger.LogMessage(string.Format(Translator.GetItemText("txtUnableToLoadModel"), strModelName));
                    // Resetting the selection re-enters this handler with index -1, which skips
                    // loading and only refreshes validation.
                    lstModels.SelectedIndex = -1;
                }
            }
            m_wizUIEngine.UpdateValidationState();
        }

        private void lstTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadEDMXResult();
            m_wizUIEngine.UpdateValidationState();
        }

        //*********************************************************************
        #region IWizUIStepHandler implementation
        public override string Header
        {
            get { return Translations.Edmx_Header; }
        }
        public override string Description
        {
            get { return Translations.Edmx_Description; }
        }

        /// <summary>
        /// Splits the translated control texts into one entry per line; CRLF is first reduced to
        /// LF, so "a\r\nb\nc" gives a, b and c with no stray carriage returns.
        /// </summary>
        public override string[] DefaultTranslation
        {
            get { return Translations.Edmx_Controls.Replace("\r\n", "\n").Split('\n'); }
        }

        /// <summary>
        /// InitInfo must run first, because LoadEDMXResult reads m_app and m_edmxInfo.
        /// </summary>
        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);
            InitInfo();
            LoadEDMXResult();
        }

        /// <summary>
        /// Replays the saved choices: it reloads the stored assembly, selects the stored model,
        /// then selects the type whose full name matches exactly. Selecting the model by item runs
        /// the model handler, which fills the types. If the saved model or type is absent, the
        /// first one chosen by the cascade stays selected.
        /// </summary>
        void RestoreEDMXInfo()
        {
            if (LoadModelListFromAssembly(m_edmxInfo.AssemblyFileFullPath))
            {
                string strModelName = m_edmxInfo.ModelName;
                if (!string.IsNullOrEmpty(strModelName) && lstModels.Items.Contains(strModelName))
                {
                    lstModels.SelectedItem = strModelName;
                    string strPocoFullTypeName = m_edmxInfo.PocoTypeFullName;
                    if (!string.IsNullOrEmpty(strPocoFullTypeName))
                    {
                        int nIndex = -1;
                        for (int i = 0; i < lstType.Items.Count; i++)
                        {
                            PocoTypeItem pocoItem = lstType.Items[i] as PocoTypeItem;
                            if (pocoItem != null && pocoItem.Text == strPocoFullTypeName)
                            {
                                nIndex = i;
                                break;
                            }
                        }
                        if (nIndex != -1)
                        {
                            lstType.SelectedIndex = nIndex;
                        }
                    }
       

                }
            }


            m_wizUIEngine.UpdateValidationState();
        }


        /// <summary>
        /// Binds the step to the shared context: reads the application and generation info, then
        /// fetches or creates the InfoEDMX entry.
        /// </summary>
        private void InitInfo()
        {
            m_app = m_dictContext[ContextDicEntryName.ApplicationEntry] as Application;
            m_generationInfo = m_dictContext[ContextDicEntryName.TransactionGenerationInfoEntry] as InfoTransactionGeneration;
            string strDefaultFileName;
            string strSolutionTransactionRowsetTreeName = m_generationInfo.TransactionRowsetTreeName;


            // The root output name wins; otherwise the name is built from the tree name. Example:
            // tree "Order" gives "DalteRiaOrder.pmbx".
            if (m_dictContext.ContainsKey(ContextDicEntryName.RootOutputFileNameEntry))
                strDefaultFileName = m_dictContext[ContextDicEntryName.RootOutputFileNameEntry] as string;
            else
                strDefaultFileName = string.Format("DalteRia{0}.pmbx", strSolutionTransactionRowsetTreeName);

          
            if (m_dictContext.ContainsKey(ContextDicEntryName.EDMXInfoEntry))
            {
                m_edmxInfo = m_dictContext[ContextDicEntryName.EDMXInfoEntry] as InfoEDMX;
                string strEDMXRowsetTreeName = m_edmxInfo.TransRowsetTreeDefName;

                // A stored entry is only updated and replayed when its tree name differs, ignoring
                // case, from the current one; stored "order" against current "Order" compares
                // equal, so nothing is restored.
                if (string.Compare(strEDMXRowsetTreeName, strSolutionTransactionRowsetTreeName, true) != 0)
                {
                   m_edmxInfo.TransRowsetTreeDefName = strSolutionTransactionRowsetTreeName;
                   RestoreEDMXInfo();
                }
            }
            else
            {
                // Stored in the context so later steps, and later returns to this step, share the
                // same object.
                m_edmxInfo = new InfoEDMX(m_generationInfo.TransactionRowsetTreeName);
                m_dictContext.Add(ContextDicEntryName.EDMXInfoEntry, m_edmxInfo);
            }

            // Reset to the default on every call; CommitStep may then replace it with a name based
            // on the assembly.
            m_edmxInfo.EFAdaptorOutputFileName = strDefaultFileName;
        }

        /// <summary>
        /// Asks the engine to check the application and generation-info entries against their
        /// expected types, paired by position; InitInfo then reads both with no further check.
        /// </summary>
        public override bool ValidatePrerequesite(out string strError)
        {
            bool bRes = true;
            bRes = m_wizUIEngine.ValidatePrerequesite(new string[] { ContextDicEntryName.ApplicationEntry, ContextDicEntryName.TransactionGenerationInfoEntry },
                    new Type[] { typeof(Application), typeof(InfoTransactionGeneration) }, out strError);
            return bRes;
        }

        /// <summary>
        /// Ready once any type is selected; a type can only be listed after an assembly and a model
        /// have loaded.
        /// </summary>
        public override bool IsReadyForNext
        {
            get 
            {
                bool bReadyForNext;

                bReadyForNext = lstType.SelectedIndex != -1;
                return bReadyForNext;
            }
        }

       

        /// <summary>
        /// When visible, copies the choices into the shared InfoEDMX and succeeds only when both a
        /// model and a type are selected; the assembly path and output name are written even on
        /// failure. A hidden step succeeds without touching the info.
        /// </summary>
        public override bool CommitStep(bool bFoward)
        {
            bool bSuccess = false;
            string strFileName;

            if (IsVisibleStep)
            {
                m_edmxInfo.AssemblyFileFullPath = editAssemblyName.Text;
                // Example: an assembly named Shop.Data.dll gives the output name Shop.Data.pmbx;
                // an empty box keeps the default from InitInfo.
                strFileName = Path.GetFileNameWithoutExtension(editAssemblyName.Text);
                if (!string.IsNullOrEmpty(strFileName))
                    m_edmxInfo.EFAdaptorOutputFileName = strFileName + ".pmbx";
                if (lstModels.SelectedIndex != -1)
                {
                    m_edmxInfo.ModelName = lstModels.SelectedItem.ToString();
                    if (lstType.SelectedIndex != -1)
                    {
                        m_edmxInfo.PocoTypeFullName = (lstType.SelectedItem as PocoTypeItem).Text;
                        bSuccess = true;
                    }
                }
            }
            else
            {
                bSuccess = true;
            }

            return bSuccess;
        }

        #endregion

        /// <summary>
        /// List item that wraps a type so the combo box shows its full name; that same name is what
        /// CommitStep saves and RestoreEDMXInfo matches on. A null type shows as an empty string.
        /// </summary>
        internal class PocoTypeItem
        {
            public  Type  TypePoco;

            public string Text
            {
                get
                {
                    return TypePoco != null ? TypePoco.FullName : string.Empty;
                }
            }

            public PocoTypeItem(Type typePoco)
            {
                TypePoco = typePoco;
            }
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Shows the nodes from the last comparison in a modal dialog, disposed once it closes.
        /// </summary>
        private void btnDetails_Click(object sender, EventArgs e)
        {
            using (DisplayEFMapping frmDispEFMapping = new DisplayEFMapping(m_nodePOCOs))
            {
                frmDispEFMapping.ShowDialog();
            }
        }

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
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblEDMXAssembly = new System.Windows.Forms.Label();
            this.editAssemblyName = new System.Windows.Forms.TextBox();
            this.btnBrowseAssembly = new System.Windows.Forms.Button();
            this.lbModel = new System.Windows.Forms.Label();
            this.openFileDlgAssem = new System.Windows.Forms.OpenFileDialog();
            this.lblType = new System.Windows.Forms.Label();
            this.lstType = new System.Windows.Forms.ComboBox();
            this.lblMapping = new System.Windows.Forms.Label();
            this.lstModels = new System.Windows.Forms.ComboBox();
            this.editResult = new System.Windows.Forms.TextBox();
            this.btnDetails = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblEDMXAssembly
            // 
            this.lblEDMXAssembly.AutoSize = true;
            this.lblEDMXAssembly.Location = new System.Drawing.Point(12, 15);
            this.lblEDMXAssembly.Name = "lblEDMXAssembly";
            this.lblEDMXAssembly.Size = new System.Drawing.Size(88, 13);
            this.lblEDMXAssembly.TabIndex = 0;
            this.lblEDMXAssembly.Text = "EDMX Assembly:";
            // 
            // editAssemblyName
            // 
            this.editAssemblyName.Location = new System.Drawing.Point(160, 12);
            this.editAssemblyName.Name = "editAssemblyName";
            this.editAssemblyName.ReadOnly = true;
            this.editAssemblyName.Size = new System.Drawing.Size(270, 20);
            this.editAssemblyName.TabIndex = 1;
            // 
            // btnBrowseAssembly
            // 
            this.btnBrowseAssembly.Location = new System.Drawing.Point(436, 10);
            this.btnBrowseAssembly.Name = "btnBrowseAssembly";
            this.btnBrowseAssembly.Size = new System.Drawing.Size(34, 23);
            this.btnBrowseAssembly.TabIndex = 2;
            this.btnBrowseAssembly.Text = "...";
            this.toolTip.SetToolTip(this.btnBrowseAssembly, "Browse for assembly containing an EDMX model");
            this.btnBrowseAssembly.UseVisualStyleBackColor = true;
            this.btnBrowseAssembly.Click += new System.EventHandler(this.btnBrowseAssembly_Click);
            // 
            // lbModel
            // 
            this.lbModel.AutoSize = true;
            this.lbModel.Location = new System.Drawing.Point(12, 40);
            this.lbModel.Name = "lbModel";
            this.lbModel.Size = new System.Drawing.Size(39, 13);
            this.lbModel.TabIndex = 3;
            this.lbModel.Text = "Model:";
            // 
            // openFileDlgAssem
            // 
            this.openFileDlgAssem.DefaultExt = "dll";
            this.openFileDlgAssem.FileName = "openFileDlgAssem";
            this.openFileDlgAssem.Filter = "Assembly (*.dll)|*.dll|Executable (*.exe)|*.exe";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(12, 65);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(64, 13);
            this.lblType.TabIndex = 5;
            this.lblType.Text = "Type found:";
            // 
            // lstType
            // 
            this.lstType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstType.FormattingEnabled = true;
            this.lstType.Location = new System.Drawing.Point(160, 63);
            this.lstType.Name = "lstType";
            this.lstType.Size = new System.Drawing.Size(310, 21);
            this.lstType.TabIndex = 6;
            this.lstType.SelectedIndexChanged += new System.EventHandler(this.lstTypes_SelectedIndexChanged);
            // 
            // lblMapping
            // 
            this.lblMapping.AutoSize = true;
            this.lblMapping.Location = new System.Drawing.Point(12, 91);
            this.lblMapping.Name = "lblMapping";
            this.lblMapping.Size = new System.Drawing.Size(79, 13);
            this.lblMapping.TabIndex = 7;
            this.lblMapping.Text = "Mapping result:";
            // 
            // lstModels
            // 
            this.lstModels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstModels.FormattingEnabled = true;
            this.lstModels.Location = new System.Drawing.Point(160, 37);
            this.lstModels.Name = "lstModels";
            this.lstModels.Size = new System.Drawing.Size(310, 21);
            this.lstModels.TabIndex = 4;
            this.lstModels.SelectedIndexChanged += new System.EventHandler(this.lstModels_SelectedIndexChanged);
            // 
            // editResult
            // 
            this.editResult.AcceptsReturn = true;
            this.editResult.Location = new System.Drawing.Point(15, 107);
            this.editResult.Multiline = true;
            this.editResult.Name = "editResult";
            this.editResult.ReadOnly = true;
            this.editResult.Size = new System.Drawing.Size(455, 109);
            this.editResult.TabIndex = 8;
            // 
            // btnDetails
            // 
            this.btnDetails.Enabled = false;
            this.btnDetails.Location = new System.Drawing.Point(410, 222);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(60, 23);
            this.btnDetails.TabIndex = 9;
            this.btnDetails.Text = "Details";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // StepEDMXInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.editResult);
            this.Controls.Add(this.lblMapping);
            this.Controls.Add(this.lstType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lbModel);
            this.Controls.Add(this.btnBrowseAssembly);
            this.Controls.Add(this.editAssemblyName);
            this.Controls.Add(this.lblEDMXAssembly);
            this.Controls.Add(this.lstModels);
            this.Name = "StepEDMXInfo";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblEDMXAssembly;
        private System.Windows.Forms.TextBox editAssemblyName;
        private System.Windows.Forms.Button btnBrowseAssembly;
        private System.Windows.Forms.Label lbModel;
        private System.Windows.Forms.OpenFileDialog openFileDlgAssem;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.ComboBox lstType;
        private System.Windows.Forms.Label lblMapping;
        private System.Windows.Forms.ComboBox lstModels;
        private System.Windows.Forms.TextBox editResult;
        private System.Windows.Forms.Button btnDetails;
    }
}
