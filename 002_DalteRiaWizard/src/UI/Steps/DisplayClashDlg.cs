/*
 * Lists the name clashes found by a typed instance check, one row per error and four columns. The
 * dialog's texts and column headers come from a translation table. Its OK button returns
 * DialogResult.OK and is also the accept button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalteRia.Toolkit.WF;

namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Lists the name clashes a typed instance check found: the generated name, what it was
    /// generated for, and what it clashes with.
    /// </summary>
    public class DisplayClashDlg : Form
    {
        private Label lblClash;
        private ListView lvClash;
        private Button butOK;

        public DisplayClashDlg(TypedInstanceNameClash nameClash)
        {
            InitializeComponent();

            // CRLF is turned into LF before splitting, so the table splits into one entry per
            // line.
            ControlTextTranslator translator = new ControlTextTranslator(Translations.Clash_Controls.Replace("\r\n", "\n").Split('\n'));
            translator.TranslateControl(this);
            // The column widths add up to 200+160+130+90 = 580, which fits inside the 596-wide
            // list.
            lvClash.Columns.Add(translator.GetItemText("colClashObjectName"), 200);
            lvClash.Columns.Add(translator.GetItemText("colSourceName"), 160);
            lvClash.Columns.Add(translator.GetItemText("colSourceType"), 130);
            lvClash.Columns.Add(translator.GetItemText("colClashObjectType"), 90);

            foreach (TypedInstanceNameClash.ErrorInfo errInfo in nameClash.ErrorList)
            {
                // Subitems follow the column order; the two type values are shown through
                // ToString.
                lvClash.Items.Add(new ListViewItem(new string[] {
                    errInfo.ClashObjectName,
                    errInfo.SourceName,
                    errInfo.SourceType.ToString(),
                    errInfo.ClashObjectType.ToString() }));
            }
        }

        private void InitializeComponent()
        {
            this.lblClash = new Label();
            this.lvClash = new ListView();
            this.butOK = new Button();
            this.SuspendLayout();
            // 
            // lblClash
            // 
            this.lblClash.Location = new Point(12, 9);
            this.lblClash.Name = "lblClash";
            this.lblClash.Size = new Size(596, 32);
            // 
            // lvClash
            // 
            this.lvClash.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvClash.FullRowSelect = true;
            this.lvClash.Location = new Point(12, 44);
            this.lvClash.Name = "lvClash";
            this.lvClash.Size = new Size(596, 240);
            this.lvClash.View = View.Details;
            // 
            // butOK
            // 
            this.butOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.butOK.DialogResult = DialogResult.OK;
            this.butOK.Location = new Point(528, 294);
            this.butOK.Name = "butOK";
            this.butOK.Size = new Size(80, 23);
            // 
            // DisplayClashDlg
            // 
            this.AcceptButton = this.butOK;
            this.ClientSize = new Size(620, 329);
            this.Controls.Add(this.lblClash);
            this.Controls.Add(this.lvClash);
            this.Controls.Add(this.butOK);
            this.MinimizeBox = false;
            this.Name = "DisplayClashDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
