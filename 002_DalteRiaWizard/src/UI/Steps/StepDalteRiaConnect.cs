/*
 * Collects the login settings for the generator: the repository and data connections, system,
 * program, user, password and language. On a forward commit it opens an Application with these
 * settings. The constructor fills the connection lists once. ShowStep fetches or creates the
 * shared InfoDalteRiaInit through InitInfo, and InitControl copies it into the controls. Choosing
 * a repository connection fills the user, the language and the system list, and choosing a system
 * fills the program list. CommitStep copies the controls back into the same object, switches the
 * UI culture and stores the opened Application under ApplicationEntry in m_dictContext, which
 * other steps read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using DalteRia.Toolkit;
using DalteRia.Wizard.Generator;
using Info = DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Wizard step that collects login details into an InfoDalteRiaInit kept in the shared context.
    /// On a forward commit it also stores an Application under ApplicationEntry.
    /// </summary>
    public class StepDalteRiaConnect : StepBase
    {
        /// <summary>
        /// The same instance is held in m_dictContext, so edits made here are visible to later
        /// steps without a separate write-back.
        /// </summary>
        private Info.InfoDalteRiaInit m_dalteRiaInitInfo;
        internal ComboBox cboDataConnection;
        internal Label lblDataConnection;
        internal ComboBox cboLanguage;
        internal TextBox txtPassword;
        internal Label lblPassword;
        internal ComboBox cboUser;
        internal ComboBox cboProgram;
        internal ComboBox cboSystem;
        internal ComboBox cboConnection;
        private System.ComponentModel.IContainer components;
        internal Label lblLanguage;
        internal Label lblUser;
        internal Label lblProgram;
        internal Label lblSystem;
        internal Label lblConnection;

        public StepDalteRiaConnect()
            : base("StepDalteRiaConnectConfig")
        {
            InitializeComponent();
            // Filled at construction so the combo items exist before InitControl assigns their
            // Text values.
            LoadListOfConnections();
        }

        protected StepDalteRiaConnect(Type typeConfig)
            : base(typeConfig)
        {
            InitializeComponent();
            LoadListOfConnections();
        }

        /// <summary>
        /// Reuses an existing context entry so that returning to the step keeps earlier edits.
        /// Otherwise it seeds a new object from the running Application when there is one, or from
        /// resources, and registers it. The as-cast yields null if the entry holds another type.
        /// </summary>
        private void InitInfo()
        {
            if (m_dictContext.ContainsKey(Info.ContextDicEntryName.DalteRiaInitInfoEntry))
                m_dalteRiaInitInfo = m_dictContext[Info.ContextDicEntryName.DalteRiaInitInfoEntry] as Info.InfoDalteRiaInit;
            else
            {
                m_dalteRiaInitInfo = new Info.InfoDalteRiaInit();
                Application app = Application.GetApplication();
                if (app != null)
                    m_dalteRiaInitInfo.InitFromApplication(app);
                else
                    m_dalteRiaInitInfo.InitFromResx();

                m_dictContext.Add(Info.ContextDicEntryName.DalteRiaInitInfoEntry, m_dalteRiaInitInfo);
            }
        }

        /// <summary>
        /// Each list starts with an empty item. Every connection code goes into the data-connection
        /// list, but only codes whose $ConnectionType equals "Repository" (case-insensitive) go
        /// into the repository list. Example: codes A (Repository) and B (other) give cboConnection
        /// "", A and cboDataConnection "", A, B.
        /// </summary>
        private void LoadListOfConnections()
        {
            cboConnection.Items.Clear();
            cboDataConnection.Items.Clear();
            cboConnection.Items.Add("");
            cboDataConnection.Items.Add("");

            Application app = Application.GetApplication();
            // When no Application is running, a temporary one is created only to read the
            // connection list and is disposed afterwards.
            bool bShouldDeleteApp = false;
			if (app == null)
			{
				app = Application.Create();
				bShouldDeleteApp = true;
			}

            ChoiceList list = app.Connections.List();
            if (list != null)
            {
                for (int i = 0, n = list.Count; i < n; i++)
                {
                    string strCode = list.GetCode(i);

                    string strConnType;
                    app.Connections.GetInfo(null, false, strCode, null, "$ConnectionType", out strConnType);
                    cboDataConnection.Items.Add(strCode);
                    // A null type compares unequal, so such a code lands only in the
                    // data-connection list.
                    if (string.Compare(strConnType, "Repository", true) == 0)
                        cboConnection.Items.Add(strCode);
                }
            }

            if (bShouldDeleteApp)
                app.Dispose();
        }

        /// <summary>
        /// The order matters: setting cboConnection can raise OnRepCnxChanged, which clears the
        /// user and password and refills the system list. The later assignments then restore the
        /// stored values over that reset.
        /// </summary>
        private void InitControl()
        {
            cboConnection.Text = m_dalteRiaInitInfo.RepConnectionName;
            cboDataConnection.Text = m_dalteRiaInitInfo.DataConnectionName;
            cboSystem.Text = m_dalteRiaInitInfo.SystemName;
            cboProgram.Text = m_dalteRiaInitInfo.ProgramName;
            cboUser.Text = m_dalteRiaInitInfo.UserName;
            txtPassword.Text = m_dalteRiaInitInfo.Password;
            // Uses the LanguageCode value as an item index, so the item order built in ShowStep
            // must match the enum's numeric order.
            cboLanguage.SelectedIndex = (int)m_dalteRiaInitInfo.Language;
        }

        private void UpdateDalteRiaInitInfoFromControl()
        {
            m_dalteRiaInitInfo.RepConnectionName = cboConnection.Text;
            m_dalteRiaInitInfo.DataConnectionName = cboDataConnection.Text;
            m_dalteRiaInitInfo.SystemName = cboSystem.Text;
            m_dalteRiaInitInfo.ProgramName = cboProgram.Text;
            m_dalteRiaInitInfo.UserName = cboUser.Text;
            m_dalteRiaInitInfo.Password = txtPassword.Text;
            // The inverse of InitControl: the selected index becomes the LanguageCode value.
            m_dalteRiaInitInfo.Language = (LanguageCode)cboLanguage.SelectedIndex;
        }

        #region impl StepBase
        public override bool IsReadyForNext
        {
            get
            {
                // The data connection and password may be empty, but the repository connection,
                // system, program and user may not, and a language must be selected.
                bool bIsReady = cboConnection.Text != string.Empty && cboSystem.Text != string.Empty &&
                    cboProgram.Text != string.Empty && cboUser.Text != string.Empty && cboLanguage.SelectedIndex > -1;
                return bIsReady;
            }
        }

        public override string Header
        {
            get { return Translations.Connect_Header; }
        }

        public override string Description
        {
            get { return Translations.Connect_Description; }
        }

        public override string[] DefaultTranslation
        {
            // CRLF is normalised first so that resources with either line ending split into the
            // same list.
            get { return Translations.Connect_Controls.Replace("\r\n", "\n").Split('\n'); }
        }

        /// <summary>
        /// Culture switching runs before the readiness check, so a language change applies even
        /// when the step is rejected. Only a ready, forward commit tries to open the Application,
        /// and failing to open it rejects the step.
        /// </summary>
        public override bool CommitStep(bool bFoward)
        {
            UpdateDalteRiaInitInfoFromControl();
            UpdateUICulture();
            bool bAccept = IsReadyForNext;
            if (bAccept && bFoward)
            {
                Application app = Utility.GetApplication(
                    m_dalteRiaInitInfo.SystemName,
                    m_dalteRiaInitInfo.ProgramName,
                    m_dalteRiaInitInfo.RepConnectionName,
                    m_dalteRiaInitInfo.DataConnectionName,
                    m_dalteRiaInitInfo.UserName,
                    m_dalteRiaInitInfo.Password,
                    m_dalteRiaInitInfo.Language, false);
                bAccept = app != null;
                // Keeps ApplicationEntry in line with the latest attempt: it is replaced on
                // success and removed on failure, so no stale Application survives a failed login.
                if (m_dictContext.ContainsKey(Info.ContextDicEntryName.ApplicationEntry))
                {
                    if (app == null)
                        m_dictContext.Remove(Info.ContextDicEntryName.ApplicationEntry);
                    else
                        m_dictContext[Info.ContextDicEntryName.ApplicationEntry] = app;
                }
                else
                {
                    if (app != null)
                        m_dictContext.Add(Info.ContextDicEntryName.ApplicationEntry, app);
                }
            }
            return bAccept;
        }

        /// <summary>
        /// Only French maps to "fr". Every other language, including Default, Spanish, German and
        /// Italian, maps to "en". The thread culture is replaced, and the engine notified, only
        /// when the two-letter name differs. Example: current fr-FR with German chosen gives "fr"
        /// != "en", so the culture is set to en.
        /// </summary>
        private void UpdateUICulture()
        {
            CultureInfo currentCulture = CultureInfo.CurrentUICulture;
            bool bUpdate = false;
            if (m_dalteRiaInitInfo.Language == LanguageCode.French)
            {
                if (string.Compare(currentCulture.TwoLetterISOLanguageName, "fr", true) != 0)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr");
                    bUpdate = true;
                }
            }
            else
            {
                if (string.Compare(currentCulture.TwoLetterISOLanguageName, "en", true) != 0)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    bUpdate = true;
                }
            }

            if (bUpdate)
                WizUIEngine.OnUICultureChanged();
        }

        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);

            // The items are rebuilt with translated texts. Without a translator the designer's
            // English items stay.
            ControlTextTranslatorBase translator = this.Translator;
            if (translator != null)
            {
                cboLanguage.Items.Clear();
                cboLanguage.Items.AddRange(new object[] {
                    translator.GetItemText("cbDefault"),
                    translator.GetItemText("cbFrench"),
                    translator.GetItemText("cbEnglish"),
                    translator.GetItemText("cbSpanish"),
                    translator.GetItemText("cbGerman"),
                    translator.GetItemText("cbItalian")    
                });
            }
            // Reset to Default first; InitControl then applies the stored language.
            cboLanguage.SelectedIndex = (int)LanguageCode.Default;

            InitInfo();
            InitControl();
        }
        #endregion

        #region cbo logic
        /// <summary>
        /// Shared TextChanged handler for the editable fields; it asks the wizard engine to
        /// revalidate after each edit.
        /// </summary>
        private void txtParam_TextChanged(object sender, EventArgs e)
        {
            m_wizUIEngine.UpdateValidationState();
        }

        /// <summary>
        /// Any stored choice below the connection is now stale, so system, program, user, password
        /// and language are cleared first. Then the user and language are read from the
        /// connection's $UserCode and $Language settings, and the system list is queried.
        /// </summary>
        private void OnRepCnxChanged(object sender, EventArgs e)
        {
            string strNewSel = cboConnection.Text;
            cboSystem.Text = "";
            cboProgram.Text = "";
            cboUser.Text = "";
            txtPassword.Text = "";
            cboLanguage.Text = "";

            if (!string.IsNullOrEmpty(strNewSel))
            {
                Application app = Application.GetApplication();
                bool bShouldDelete = false;
                if (app == null)
                {
                    app = Application.Create();
                    bShouldDelete = true;
                }

                string strUserName, strLanguage;
                app.Connections.GetInfo(null, false, strNewSel, null, "$UserCode", out strUserName);
                app.Connections.GetInfo(null, false, strNewSel, null, "$Language", out strLanguage);
                cboUser.Text = strUserName;
                txtPassword.Text = "";
                // An unrecognised or missing language name gives Default.
                cboLanguage.SelectedIndex = (int)GetLanguageCode(strLanguage);

                // Open or query failures are ignored and leave the system list unchanged. On
                // success, FillCombo selects the first system, which raises OnSysChanged and fills
                // the programs.
                try
                {
                    using (Connection cnx = app.Connections.Open(strNewSel))
                        FillCombo(cnx, cboSystem, "SELECT APPSYSTNAME FROM SYSTSYST", new string[0]);
                }
                catch { }

                if (bShouldDelete)
                    app.Dispose();
            }

            m_wizUIEngine.UpdateValidationState();
        }

        /// <summary>
        /// Matches English or French names case-insensitively. Example: "ALLEMAND" gives German. A
        /// null or unknown name gives Default.
        /// </summary>
        private LanguageCode GetLanguageCode(string strLanguage)
        {
            LanguageCode lc;
            if (string.Compare(strLanguage, "French", true) == 0 || string.Compare(strLanguage, "Français", true) == 0)
                lc = LanguageCode.French;
            else if (string.Compare(strLanguage, "English", true) == 0 || string.Compare(strLanguage, "Anglais", true) == 0)
                lc = LanguageCode.English;
            else if (string.Compare(strLanguage, "Spanish", true) == 0 || string.Compare(strLanguage, "Espagnol", true) == 0)
				lc = LanguageCode.Spanish;
            else if (string.Compare(strLanguage, "German", true) == 0 || string.Compare(strLanguage, "Allemand", true) == 0)
				lc = LanguageCode.German;
            else if (string.Compare(strLanguage, "Italian", true) == 0 || string.Compare(strLanguage, "Italien", true) == 0)
                lc = LanguageCode.Italian;	       
            else
                lc = LanguageCode.Default;

            return lc;
        }

        /// <summary>
        /// Binds arrParam by position (index 0 to the first placeholder) and reads column 0 of each
        /// row while Fetch returns 0. Values starting with "$" are skipped. Example: rows "$SYS"
        /// and "PROD" give the items ["PROD"]. The items are then replaced and the first one
        /// selected; with no rows the combo is left empty with no selection.
        /// </summary>
        private void FillCombo(Connection cnx, ComboBox comboBox, String strSqlCmd, String[] arrParam)
        {
            // 128 is only the initial capacity; the list grows as needed.
            List<string> itemsList = new List<string>(128);

            using (SqlCommand sqlCmd = cnx.SqlCommands.Open(strSqlCmd, SqlOptimization.OptimizeNavigation))
            {
                int nIndex = 0;
                foreach (string strParam in arrParam)
                {
                    sqlCmd.SetParameterValue(nIndex, strParam);
                    nIndex++;
                }

                SqlCursor sqlCurs;
                sqlCmd.Execute(out sqlCurs);
                using (sqlCurs)
                {
                    while (sqlCurs.Fetch() == 0)
                    {
                        string strVal = sqlCurs.GetColumnValue(0);
                        if (!strVal.StartsWith("$"))
                            itemsList.Add(strVal);
                    }
                }
            }

            comboBox.Items.Clear();
            comboBox.Items.AddRange(itemsList.ToArray());
            if (itemsList.Count > 0)
                comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// An empty system clears the program. Otherwise it reuses a connection already open under
        /// the repository name, or opens one for the query. Query errors are swallowed.
        /// </summary>
        private void OnSysChanged(object sender, EventArgs e)
        {
            string strNewSel = cboSystem.Text;
            if (string.IsNullOrEmpty(strNewSel))
                cboProgram.Text = "";
            else
            {
                Application app = Application.GetApplication();
                bool bShouldDeleteApp = false;
                if (app == null)
                {
                    app = Application.Create();
                    bShouldDeleteApp = true;
                }
                Connection cnx = null;
                bool bShouldDeleteConnection = false;
                try
                {
                    cnx = app.Connections.Find(cboConnection.Text, null);
                    if (cnx == null)
                    {
                        cnx = app.Connections.Open(cboConnection.Text);
                        bShouldDeleteConnection = true;
                    }

                    FillCombo(cnx, cboProgram, "SELECT APPNAME FROM SYSTAPP WHERE APPSYSTNAME=:P1", new string[] { cboSystem.Text });
                }
                catch { }
                finally
                {
                    // Disposes only what this method opened; a connection found through Find stays
                    // with its Application.
                    if (bShouldDeleteConnection)
                        cnx.Dispose();

                    if (bShouldDeleteApp)
                        app.Dispose();
                }
            }

            m_wizUIEngine.UpdateValidationState();
        }

        /// <summary>
        /// Revalidates when the program selection changes.
        /// </summary>
        private void OnPrgChanged(object sender, EventArgs e)
        {
            m_wizUIEngine.UpdateValidationState();
        }
        #endregion init

        #region initialization
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Wires TextChanged to txtParam_TextChanged for the editable fields, and
        /// SelectedIndexChanged on the connection and system combos to drive the cascading refills.
        /// </summary>
        private void InitializeComponent()
        {
            this.cboDataConnection = new System.Windows.Forms.ComboBox();
            this.lblDataConnection = new System.Windows.Forms.Label();
            this.cboLanguage = new System.Windows.Forms.ComboBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.cboUser = new System.Windows.Forms.ComboBox();
            this.cboProgram = new System.Windows.Forms.ComboBox();
            this.cboSystem = new System.Windows.Forms.ComboBox();
            this.cboConnection = new System.Windows.Forms.ComboBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblProgram = new System.Windows.Forms.Label();
            this.lblSystem = new System.Windows.Forms.Label();
            this.lblConnection = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cboDataConnection
            // 
            this.cboDataConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDataConnection.Location = new System.Drawing.Point(169, 220);
            this.cboDataConnection.Name = "cboDataConnection";
            this.cboDataConnection.Size = new System.Drawing.Size(233, 23);
            this.cboDataConnection.TabIndex = 13;
            this.cboDataConnection.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // lblDataConnection
            // 
            this.lblDataConnection.AutoSize = true;
            this.lblDataConnection.Location = new System.Drawing.Point(7, 219);
            this.lblDataConnection.Name = "lblDataConnection";
            this.lblDataConnection.Size = new System.Drawing.Size(97, 15);
            this.lblDataConnection.TabIndex = 12;
            this.lblDataConnection.Text = "Data Connection";
            // 
            // cboLanguage
            // 
            this.cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLanguage.Items.AddRange(new object[] {
            "Default",
            "French",
            "English",
            "Spanish",
            "German",
            "Italian"});
            this.cboLanguage.Location = new System.Drawing.Point(169, 188);
            this.cboLanguage.Name = "cboLanguage";
            this.cboLanguage.Size = new System.Drawing.Size(233, 23);
            this.cboLanguage.TabIndex = 11;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(169, 156);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(233, 23);
            this.txtPassword.TabIndex = 9;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(7, 155);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(61, 15);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = "Password";
            // 
            // cboUser
            // 
            this.cboUser.Location = new System.Drawing.Point(169, 124);
            this.cboUser.Name = "cboUser";
            this.cboUser.Size = new System.Drawing.Size(233, 23);
            this.cboUser.TabIndex = 7;
            this.cboUser.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // cboProgram
            // 
            this.cboProgram.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboProgram.Location = new System.Drawing.Point(169, 92);
            this.cboProgram.Name = "cboProgram";
            this.cboProgram.Size = new System.Drawing.Size(233, 23);
            this.cboProgram.TabIndex = 5;
            this.cboProgram.SelectedIndexChanged += new System.EventHandler(this.OnPrgChanged);
            this.cboProgram.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // cboSystem
            // 
            this.cboSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSystem.Location = new System.Drawing.Point(169, 60);
            this.cboSystem.Name = "cboSystem";
            this.cboSystem.Size = new System.Drawing.Size(233, 23);
            this.cboSystem.TabIndex = 3;
            this.cboSystem.SelectedIndexChanged += new System.EventHandler(this.OnSysChanged);
            this.cboSystem.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // cboConnection
            // 
            this.cboConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConnection.Location = new System.Drawing.Point(169, 28);
            this.cboConnection.Name = "cboConnection";
            this.cboConnection.Size = new System.Drawing.Size(233, 23);
            this.cboConnection.TabIndex = 1;
            this.cboConnection.SelectedIndexChanged += new System.EventHandler(this.OnRepCnxChanged);
            this.cboConnection.TextChanged += new System.EventHandler(this.txtParam_TextChanged);
            // 
            // lblLanguage
            // 
            this.lblLanguage.AutoSize = true;
            this.lblLanguage.Location = new System.Drawing.Point(7, 187);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(58, 15);
            this.lblLanguage.TabIndex = 10;
            this.lblLanguage.Text = "Language";
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(7, 123);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(32, 15);
            this.lblUser.TabIndex = 6;
            this.lblUser.Text = "User";
            // 
            // lblProgram
            // 
            this.lblProgram.AutoSize = true;
            this.lblProgram.Location = new System.Drawing.Point(7, 91);
            this.lblProgram.Name = "lblProgram";
            this.lblProgram.Size = new System.Drawing.Size(54, 15);
            this.lblProgram.TabIndex = 4;
            this.lblProgram.Text = "Program";
            // 
            // lblSystem
            // 
            this.lblSystem.AutoSize = true;
            this.lblSystem.Location = new System.Drawing.Point(7, 59);
            this.lblSystem.Name = "lblSystem";
            this.lblSystem.Size = new System.Drawing.Size(45, 15);
            this.lblSystem.TabIndex = 2;
            this.lblSystem.Text = "System";
            // 
            // lblConnection
            // 
            this.lblConnection.AutoSize = true;
            this.lblConnection.Location = new System.Drawing.Point(7, 27);
            this.lblConnection.Name = "lblConnection";
            this.lblConnection.Size = new System.Drawing.Size(68, 15);
            this.lblConnection.TabIndex = 0;
            this.lblConnection.Text = "Connection";
            // 
            // StepDalteRiaConnect
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.cboDataConnection);
            this.Controls.Add(this.lblDataConnection);
            this.Controls.Add(this.cboLanguage);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.cboUser);
            this.Controls.Add(this.cboProgram);
            this.Controls.Add(this.cboSystem);
            this.Controls.Add(this.cboConnection);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.lblProgram);
            this.Controls.Add(this.lblSystem);
            this.Controls.Add(this.lblConnection);
            this.Name = "StepDalteRiaConnect";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
