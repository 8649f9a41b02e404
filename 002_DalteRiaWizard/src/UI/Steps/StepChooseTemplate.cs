/*
 * Wizard step that lets the user pick a template file from a folder. When the step is shown,
 * InitInfo takes the shared InfoTemplate from the wizard context, fills the folder box from a
 * saved registry value or the install directory, and scans that folder. Each loadable template's
 * header title goes into the combo box, and its file and preview paths go into a title-keyed
 * cache. Picking an entry shows the preview, writes the chosen path into the shared InfoTemplate
 * and asks the engine to revalidate; CommitStep stores the path again and saves the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DalteRia.Toolkit;
using DalteRia.Toolkit.WF;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.UI.Engine;
using EnvDTE;

namespace DalteRia.Wizard.UI.Steps
{
    public partial class StepChooseTemplate : StepBase
    {
        /// <summary>
        /// Registry location read in InitInfo and written in CommitStep, so the last folder used is
        /// offered the next time the step is shown.
        /// </summary>
        private const string REGKEY_ROOTWIZARD = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\Wizard";
        private const string REGKEY_TEMPLATEPATH = @"Template path";

        /// <summary>
        /// Shared template settings taken from the wizard context in InitInfo; the selection
        /// handler and CommitStep write TemplateFileFullPath into it, so ShowStep must run before
        /// either of them.
        /// </summary>
        private InfoTemplate m_templateInfo;
        /// <summary>
        /// Keyed by template title, the same string shown in the combo box, so the combo text looks
        /// up the file and preview paths.
        /// </summary>
        private Dictionary<string, CachedTemplateInfo> m_dictTemplateInfo;
        /// <summary>
        /// True while InitInfo sets the folder box, so the TextChanged handler skips its own rescan
        /// and the folder is scanned once.
        /// </summary>
        private bool m_bFilling;

        public StepChooseTemplate()
            : base("StepChooseTemplateConfig")
        {
            InitStep();
            InitializeComponent();
            m_bFilling = false;
        }

        protected StepChooseTemplate(Type typeConfig)
            : base(typeConfig)
        {
            InitStep();
            InitializeComponent();
            m_bFilling = false;
        }

        private void InitStep()
        {
            m_dictTemplateInfo = new Dictionary<string, CachedTemplateInfo>(64);
        }

        /// <summary>
        /// Rebuilds the combo and cache from the folder in the text box, using only files with the
        /// template extension that load as XML. When titles repeat, only the first file with that
        /// title, in the order Directory.GetFiles returns, is listed.
        /// </summary>
        private void FillTemplateComboBox()
        {
            cboTemplName.Items.Clear();
            m_dictTemplateInfo.Clear();

            string strDir = txtTemplDir.Text;

            if (Directory.Exists(strDir))
            {
                string[] strFiles = Directory.GetFiles(strDir, "*" + m_templateInfo.TemplateExtension);

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Stops the parser from fetching external DTDs or entities that a template refers
                // to; this one document is reloaded for each file.
                xmlDoc.XmlResolver = null;

                string strTitle;
                string strPreviewImage;

                foreach (string strFileFullName in strFiles)
                {
                    bool bTryOpen = true;
                    System.Xml.XmlNode nTemp, nHeader;
                    try
                    {
                        xmlDoc.Load(strFileFullName);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to load is logged and skipped without stopping the
                        // scan; for XML syntax errors, the line and position are appended to the
                        // message.
                        string strErr = string.Format(Translator.GetItemText("errUnableToOpen"), strFileFullName);
                        if (ex is System.Xml.XmlException)
                        {
                            strErr += "\r\n" + string.Format(Translator.GetItemText("errUnableToParseXml"), ((System.Xml.XmlException)ex).LineNumber, ((System.Xml.XmlException)ex).LinePosition);
                        }

                        Logger.LogMessage(strErr);
                        bTryOpen = false;
                    }
                
                    if (bTryOpen)
                    {
                        nTemp = Utility.FindXmlNode(xmlDoc, null, "Template");
                        nHeader = Utility.FindXmlNode(xmlDoc, nTemp, "Header");
                        strTitle = Utility.GetXmlNodeAttributeValue(nHeader, "title", "");
                        strPreviewImage = Utility.GetXmlNodeAttributeValue(nHeader, "previewimage", "");
                        // A relative preview path is resolved against the templates folder: with
                        // folder C:\T, "img\a.png" becomes C:\T\img\a.png and "..\b.png" becomes
                        // C:\b.png.
                        if (strPreviewImage != String.Empty)
                        {
                            strPreviewImage = Path.GetFullPath(Path.Combine(strDir, strPreviewImage));
                        }

                        if (!m_dictTemplateInfo.ContainsKey(strTitle))
                        {
                            m_dictTemplateInfo.Add(strTitle, new CachedTemplateInfo(strFileFullName, strTitle, strPreviewImage));
                            cboTemplName.Items.Add(strTitle);
                        }
                    }
                }

            }
            // After Clear the index is -1, so selecting 0 raises the selection handler. With no
            // items there is nothing to select, so the handler is called directly to clear the
            // preview and empty the stored template path.
            if (cboTemplName.Items.Count > 0)
                cboTemplName.SelectedIndex = 0;
            else
                OnTemplateSelectedIndexChanged(cboTemplName, EventArgs.Empty);
        }

        private void InitInfo()
        {
            try
            {
                // Set before the folder text changes so the TextChanged rescan is skipped; the
                // finally block resets it even if the scan throws.
                m_bFilling = true;

                // The as cast yields null if the entry has another type; ValidatePrerequesite
                // checks that this entry exists as an InfoTemplate.
                m_templateInfo = m_dictContext[ContextDicEntryName.TemplateInfoEntry] as InfoTemplate;

                string strTemplateRootPath = Utility.GetRegistryKeyValue(REGKEY_ROOTWIZARD, REGKEY_TEMPLATEPATH);
                if (string.IsNullOrEmpty(strTemplateRootPath))
                {
                    strTemplateRootPath = Path.Combine(DalteRia.Toolkit.Util.GetRepInstallDir(), "Wizards\\RootTemplates"); 
                }
                txtTemplDir.Text = strTemplateRootPath;

                FillTemplateComboBox();
            }
            finally
            {
                m_bFilling = false;
            }
        }

        public override string Header
        {
            get
            {
                return Translations.Templates_Header;
            }
        }

        public override string Description
        {
            get
            {
                return Translations.Templates_Description;
            }
        }

        public override string[] DefaultTranslation
        {
            get
            {
                // Normalises CRLF to LF before splitting, so "a\r\nb" and "a\nb" both give
                // {"a","b"}, one entry per line.
                return Translations.Templates_Controls.Replace("\r\n", "\n").Split('\n');
            }
        }

        /// <summary>
        /// Ready only when a template path is set and that file still exists; the empty path left
        /// by an empty folder keeps this false.
        /// </summary>
        public override bool IsReadyForNext
        {
            get
            {
                bool bIsReady = false;

                string strTemplFileFullName = m_templateInfo.TemplateFileFullPath;
                if (!string.IsNullOrEmpty(strTemplFileFullName))
                {
                    bIsReady = File.Exists(strTemplFileFullName);
                }

                return bIsReady;
            }
        }

        public override bool ValidatePrerequesite(out string strError)
        {
            bool bRetValue = true;

            bRetValue = m_wizUIEngine.ValidatePrerequesite(new string[] { ContextDicEntryName.TemplateInfoEntry }
                              , new Type[] { typeof(InfoTemplate) }
                              , out strError);

            return bRetValue;
        }

        /// <summary>
        /// Runs InitInfo on every showing, forward or back, so the folder is rescanned and the
        /// first template is reselected.
        /// </summary>
        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);
            InitInfo();
        }

        /// <summary>
        /// Copies the current selection into the shared info again and saves a non-empty folder
        /// even when no template is valid. Returns the same result as IsReadyForNext.
        /// </summary>
        public override bool CommitStep(bool bFoward)
        {
            if (m_dictTemplateInfo.Count > 0)
            {
                m_templateInfo.TemplateFileFullPath = m_dictTemplateInfo[cboTemplName.Text].FileFullName;
            }

            string strTemplateRootPath = txtTemplDir.Text;
            if (!string.IsNullOrEmpty(strTemplateRootPath))
            {
                Utility.SetRegistryKeyValue(REGKEY_ROOTWIZARD, REGKEY_TEMPLATEPATH, strTemplateRootPath);
            }

            bool bRetValue = IsReadyForNext;

            return bRetValue;
        }

        private void OnButTemplatesDirClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = txtTemplDir.Text;
                dialog.ShowNewFolderButton = false;
                dialog.Description = "Select your folder containing your templates:";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtTemplDir.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Each edit of the folder text triggers a full rescan, except while InitInfo is filling
        /// it.
        /// </summary>
        private void OnTemplatesDirTextChanged(object sender, EventArgs e)
        {
            if (!m_bFilling)
            {
                FillTemplateComboBox();
            }
        }

        /// <summary>
        /// Clears the picture when there are no templates, when the template has no preview
        /// attribute, or when the image file is missing.
        /// </summary>
        private void SetPreviewPicture()
        {
            string strPreviewImage = string.Empty;
            if (m_dictTemplateInfo.Count > 0)
            {
                strPreviewImage = m_dictTemplateInfo[cboTemplName.Text].PreviewImageFullName;
            }

            if (!string.IsNullOrEmpty(strPreviewImage) && File.Exists(strPreviewImage))
            {
                picPreview.Image = Image.FromFile(strPreviewImage);
            }
            else
            {
                picPreview.Image = null;
            }
        }

        private void OnTemplateSelectedIndexChanged(object sender, EventArgs e)
        {
            SetPreviewPicture();
            // Checked because the combo may be empty; the stored path is then emptied so that
            // IsReadyForNext becomes false.
            if (m_dictTemplateInfo.ContainsKey(cboTemplName.Text))
            {
                m_templateInfo.TemplateFileFullPath = m_dictTemplateInfo[cboTemplName.Text].FileFullName;
            }
            else
            {
                m_templateInfo.TemplateFileFullPath = string.Empty;
            }
            // Lets the wizard engine recompute whether Next is allowed from the new path.
            m_wizUIEngine.UpdateValidationState();
        }

        /// <summary>
        /// Per-file data cached during the scan: template path, header title, and the preview path
        /// already made absolute.
        /// </summary>
        private class CachedTemplateInfo
        {
            private string m_strFileFullName;
            private string m_strTitle;
            private string m_strPreviewImage;

            public CachedTemplateInfo(string strFileFullName, string strTitle, string strPreviewImage)
            {
                m_strFileFullName = strFileFullName;
                m_strTitle = strTitle;
                m_strPreviewImage = strPreviewImage;
            }

            public string FileFullName
            {
                get { return m_strFileFullName; }
                set { m_strFileFullName = value; }
            }

            public string Title
            {
                get { return m_strTitle; }
                set { m_strTitle = value; }
            }

            public string PreviewImageFullName
            {
                get { return m_strPreviewImage; }
                set { m_strPreviewImage = value; }
            }
        }
    }
}
