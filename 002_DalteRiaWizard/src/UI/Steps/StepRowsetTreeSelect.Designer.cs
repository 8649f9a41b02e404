using System;
using System.Windows.Forms;
namespace DalteRia.Wizard.UI.Steps
{
    partial class StepRowsetTreeSelect
    {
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
            this.cboRowset = new System.Windows.Forms.ComboBox();
            this.lblRowset = new System.Windows.Forms.Label();
            this.cboRootRowset = new System.Windows.Forms.ComboBox();
            this.lblRootRowset = new System.Windows.Forms.Label();
            this.chkUseSB = new System.Windows.Forms.CheckBox();
            this.cboSBRowsetTree = new System.Windows.Forms.ComboBox();
            this.lblSBRowsetTree = new System.Windows.Forms.Label();
            this.cboRowsetTree = new System.Windows.Forms.ComboBox();
            this.lblRowsetTree = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.grpGenType = new System.Windows.Forms.GroupBox();
            this.radRowsetTree = new System.Windows.Forms.RadioButton();
            this.radRowset = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.grpGenType.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboRowset
            // 
            this.cboRowset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboRowset.Location = new System.Drawing.Point(155, 77);
            this.cboRowset.Name = "cboRowset";
            this.cboRowset.Size = new System.Drawing.Size(181, 21);
            this.cboRowset.Sorted = true;
            this.cboRowset.TabIndex = 3;
            this.cboRowset.SelectedIndexChanged += new System.EventHandler(this.cbo_SelectedIndexChanged);
            // 
            // lblRowset
            // 
            this.lblRowset.AutoSize = true;
            this.lblRowset.Location = new System.Drawing.Point(30, 79);
            this.lblRowset.Margin = new System.Windows.Forms.Padding(30, 5, 3, 0);
            this.lblRowset.Name = "lblRowset";
            this.lblRowset.Size = new System.Drawing.Size(43, 13);
            this.lblRowset.TabIndex = 2;
            this.lblRowset.Text = "Rowset";
            // 
            // cboRootRowset
            // 
            this.cboRootRowset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboRootRowset.Location = new System.Drawing.Point(155, 181);
            this.cboRootRowset.Name = "cboRootRowset";
            this.cboRootRowset.Size = new System.Drawing.Size(181, 21);
            this.cboRootRowset.Sorted = true;
            this.cboRootRowset.TabIndex = 0;
            this.cboRootRowset.SelectedIndexChanged += new System.EventHandler(this.cbo_SelectedIndexChanged);
            // 
            // lblRootRowset
            // 
            this.lblRootRowset.AutoSize = true;
            this.lblRootRowset.Location = new System.Drawing.Point(3, 183);
            this.lblRootRowset.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.lblRootRowset.Name = "lblRootRowset";
            this.lblRootRowset.Size = new System.Drawing.Size(100, 13);
            this.lblRootRowset.TabIndex = 9;
            this.lblRootRowset.Text = "Popup\'s Root Node";
            // 
            // chkUseSB
            // 
            this.chkUseSB.AutoSize = true;
            this.chkUseSB.Location = new System.Drawing.Point(155, 104);
            this.chkUseSB.Name = "chkUseSB";
            this.chkUseSB.Size = new System.Drawing.Size(123, 17);
            this.chkUseSB.TabIndex = 4;
            this.chkUseSB.Text = "Use Selection Buffer";
            this.chkUseSB.CheckedChanged += new System.EventHandler(this.chkUseSB_CheckedChanged);
            // 
            // cboSBRowsetTree
            // 
            this.cboSBRowsetTree.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSBRowsetTree.Location = new System.Drawing.Point(155, 154);
            this.cboSBRowsetTree.Name = "cboSBRowsetTree";
            this.cboSBRowsetTree.Size = new System.Drawing.Size(181, 21);
            this.cboSBRowsetTree.Sorted = true;
            this.cboSBRowsetTree.TabIndex = 8;
            this.cboSBRowsetTree.SelectedIndexChanged += new System.EventHandler(this.cbo_SelectedIndexChanged);
            // 
            // lblSBRowsetTree
            // 
            this.lblSBRowsetTree.AutoSize = true;
            this.lblSBRowsetTree.Location = new System.Drawing.Point(3, 156);
            this.lblSBRowsetTree.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.lblSBRowsetTree.Name = "lblSBRowsetTree";
            this.lblSBRowsetTree.Size = new System.Drawing.Size(146, 13);
            this.lblSBRowsetTree.TabIndex = 7;
            this.lblSBRowsetTree.Text = "Selection Buffer Rowset Tree";
            // 
            // cboRowsetTree
            // 
            this.cboRowsetTree.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboRowsetTree.Location = new System.Drawing.Point(155, 127);
            this.cboRowsetTree.Name = "cboRowsetTree";
            this.cboRowsetTree.Size = new System.Drawing.Size(181, 21);
            this.cboRowsetTree.Sorted = true;
            this.cboRowsetTree.TabIndex = 6;
            this.cboRowsetTree.SelectedIndexChanged += new System.EventHandler(this.cboRowsetTree_SelectedIndexChanged);
            // 
            // lblRowsetTree
            // 
            this.lblRowsetTree.AutoSize = true;
            this.lblRowsetTree.Location = new System.Drawing.Point(3, 129);
            this.lblRowsetTree.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.lblRowsetTree.Name = "lblRowsetTree";
            this.lblRowsetTree.Size = new System.Drawing.Size(68, 13);
            this.lblRowsetTree.TabIndex = 5;
            this.lblRowsetTree.Text = "Rowset Tree";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.grpGenType, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblRowset, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblRootRowset, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.cboRootRowset, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblSBRowsetTree, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.cboRowset, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblRowsetTree, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.chkUseSB, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.cboRowsetTree, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.cboSBRowsetTree, 1, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(49, 21);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(369, 205);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // grpGenType
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.grpGenType, 2);
            this.grpGenType.Controls.Add(this.radRowsetTree);
            this.grpGenType.Controls.Add(this.radRowset);
            this.grpGenType.Location = new System.Drawing.Point(3, 3);
            this.grpGenType.Name = "grpGenType";
            this.grpGenType.Size = new System.Drawing.Size(363, 68);
            this.grpGenType.TabIndex = 1;
            this.grpGenType.TabStop = false;
            this.grpGenType.Text = "Generation Type";
            // 
            // radRowsetTree
            // 
            this.radRowsetTree.AutoSize = true;
            this.radRowsetTree.Location = new System.Drawing.Point(27, 19);
            this.radRowsetTree.Name = "radRowsetTree";
            this.radRowsetTree.Size = new System.Drawing.Size(123, 17);
            this.radRowsetTree.TabIndex = 0;
            this.radRowsetTree.Text = "Forms (Rowset Tree)";
            this.radRowsetTree.CheckedChanged += new System.EventHandler(this.radGenerationMode_CheckedChanged);
            // 
            // radRowset
            // 
            this.radRowset.AutoSize = true;
            this.radRowset.Location = new System.Drawing.Point(27, 41);
            this.radRowset.Name = "radRowset";
            this.radRowset.Size = new System.Drawing.Size(93, 17);
            this.radRowset.TabIndex = 1;
            this.radRowset.Text = "Form (Rowset)";
            this.radRowset.CheckedChanged += new System.EventHandler(this.radGenerationMode_CheckedChanged);
            // 
            // StepRowsetTreeSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "StepRowsetTreeSelect";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.grpGenType.ResumeLayout(false);
            this.grpGenType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.CheckBox chkUseSB;
        internal System.Windows.Forms.ComboBox cboSBRowsetTree;
        internal System.Windows.Forms.Label lblSBRowsetTree;
        internal System.Windows.Forms.ComboBox cboRowsetTree;
        internal System.Windows.Forms.Label lblRowsetTree;
        private System.Windows.Forms.ComboBox cboRootRowset;
        private System.Windows.Forms.Label lblRootRowset;
        internal System.Windows.Forms.Label lblRowset;
        internal System.Windows.Forms.ComboBox cboRowset;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        internal System.Windows.Forms.GroupBox grpGenType;
        internal System.Windows.Forms.RadioButton radRowsetTree;
        internal System.Windows.Forms.RadioButton radRowset;
    }
}
