/*
 * Shows the POCO-to-rowset-tree comparison from HelperEDMX.GetDiffWithModel as a tree. It has one
 * root per rowset node and one child per property-field pair. Missing sides are filled with
 * translated text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DalteRia.Toolkit.WF;
using DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Shows how a POCO type maps to the transaction rowset tree: each node with its class, and
    /// under it each property with its field. A node without class, a property without field or a
    /// field without property is marked.
    /// </summary>
    public class DisplayEFMapping : Form
    {
        private Label lblMapping;
        private TreeView tvMapping;
        private Button butOK;

        public DisplayEFMapping(List<InfoNodeEDMX> listNodes)
        {
            InitializeComponent();

            // The translation lines are normalized to LF before splitting, so either line ending
            // yields one entry per line.
            ControlTextTranslator translator = new ControlTextTranslator(Translations.EFMapping_Controls.Replace("\r\n", "\n").Split('\n'));
            translator.TranslateControl(this);
            // One translated text stands in for every missing class, property or field.
            string strMissing = translator.GetItemText("txtMissing");

            foreach (InfoNodeEDMX nodeInfo in listNodes)
            {
                // A node with no class shows as "Name : <missing>" and has no children, because
                // GetDiffWithModel adds no pairs for it.
                TreeNode node = tvMapping.Nodes.Add(nodeInfo.Name + " : " + (nodeInfo.POCO ?? strMissing));
                foreach (InfoNodeEDMX.PropField propField in nodeInfo.PropFields)
                {
                    // Each pair shows as "Prop = Field", with either null side replaced by the
                    // missing text.
                    node.Nodes.Add((propField.PropName ?? strMissing) + " = " + (propField.FieldName ?? strMissing));
                }
            }
            // Expands every node, so all pairs are visible without clicking.
            tvMapping.ExpandAll();
        }

        private void InitializeComponent()
        {
            this.lblMapping = new Label();
            this.tvMapping = new TreeView();
            this.butOK = new Button();
            this.SuspendLayout();
            // 
            // lblMapping
            // 
            this.lblMapping.Location = new Point(12, 9);
            this.lblMapping.Name = "lblMapping";
            this.lblMapping.Size = new Size(456, 32);
            // 
            // tvMapping
            // 
            this.tvMapping.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tvMapping.Location = new Point(12, 44);
            this.tvMapping.Name = "tvMapping";
            this.tvMapping.Size = new Size(456, 300);
            // 
            // butOK
            // 
            this.butOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.butOK.DialogResult = DialogResult.OK;
            this.butOK.Location = new Point(388, 354);
            this.butOK.Name = "butOK";
            this.butOK.Size = new Size(80, 23);
            // 
            // DisplayEFMapping
            // 
            this.AcceptButton = this.butOK;
            this.ClientSize = new Size(480, 389);
            this.Controls.Add(this.lblMapping);
            this.Controls.Add(this.tvMapping);
            this.Controls.Add(this.butOK);
            this.MinimizeBox = false;
            this.Name = "DisplayEFMapping";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
