/*
 * Holds the wizard's context as a string-keyed dictionary that can be written to and read back
 * from XML. SaveToFile asks the user for a file name, serializes the whole dictionary and writes
 * it only when the text differs from what is on disk. LoadFromFile reads such a file and then adds
 * the running application under the application entry. During loading, the OnDeserialized,
 * CanSerializeType and GetType overrides let the base class resolve stored type names and let each
 * InfoBase value run its own post-load step.
 */
namespace DalteRia.Wizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;

    using EnvDTE;

    using DalteRia.Toolkit;
    using DalteRia.Wizard.Generator.Info;
    using System.ComponentModel;

    /// <summary>
    /// This class extends the Generic <see cref="Dictionary"/> to include
    /// the xml serialization interfaces.
    /// </summary>
    [XmlRoot("dictionary")]
    public class ContextDictionary : SerializableDictionary<string, object>, IXmlSerializable
    {
        static ContextDictionary()
        {
            // The static constructor runs once, before the class is first used, so ExtraTypes
            // holds this list of Info types before any serializer is built.
            ExtraTypes = new Type[] { typeof(InfoBase), typeof(InfoEditor), typeof(InfoEDMX), typeof(InfoNodeBase), typeof(InfoNodeEDMX), typeof(InfoNodeThick), typeof(InfoNTier), typeof(InfoDalteRiaInit), typeof(InfoTemplate), typeof(InfoTI), typeof(InfoTransactionGeneration), typeof(InfoWebServiceProtocol) };
        }

        protected override void OnDeserialized(string key, object value)
        {
            // The base handling runs first, so the value is already stored under its key when an
            // InfoBase value gets its own OnDeserialized call; values of any other type get no
            // extra step.
            base.OnDeserialized(key, value);
            InfoBase info = value as InfoBase;
            if (info != null)
            {
                info.OnDeserialized();
            }
        }   // OnDeserialized

        protected override bool CanSerializeType(Type type)
        {
            // IsSubclassOf is false for InfoBase itself, so only types derived from it return
            // true.
            bool bRet = type.IsSubclassOf(typeof(InfoBase));
            return bRet;
        }

        protected override Type GetType(string strTypeFullname)
        {
            // Type.GetType returns null when the name cannot be resolved, and the caller receives
            // that null.
            return Type.GetType(strTypeFullname);
        }

        private void saveFileDialog_FileOk(object sender, CancelEventArgs e) {
            // Forbid character '_' from being in the filename
            if (Path.GetFileName(((SaveFileDialog)sender).FileName).Contains('_')){
                MessageBox.Show("'_' is not a valid character");
                e.Cancel = true;
            }
        }

        public void SaveToFile(Project project)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.InitialDirectory = Path.Combine(Util.GetRepInstallDir(), "Wizards\\Tests");
                dlg.Filter = "Rep++ Wizard Data(*.WDX)|*.wdx|All Files (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.FileOk += new CancelEventHandler(saveFileDialog_FileOk);

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Type ty = GetType();
                    // The serializer is built for the runtime type of this instance, so a derived
                    // dictionary is written as that derived type.
                    XmlSerializer xmlSer = XmlSerializer.FromTypes(new[] { ty })[0];

                    StringBuilder sb = new StringBuilder();
                    XmlWriterSettings xws = new XmlWriterSettings();
                    xws.Indent = true;
                    // Entitize writes line breaks inside values as character entities, so they
                    // survive being read back.
                    xws.NewLineHandling = NewLineHandling.Entitize;

                    using (XmlWriter xw = XmlWriter.Create(sb, xws))
                    {
                        xmlSer.Serialize(xw, this);
                        string strFilePath = dlg.FileName;
                        string strContent = sb.ToString();

                        if (project != null)
                        {
                            string strPath = Path.GetDirectoryName(strFilePath);
                            string strFileName = Path.GetFileName(strFilePath);
                            // Prefixes the project name and an underscore, e.g. project "Sales"
                            // and "C:\x\run.wdx" give "C:\x\Sales_run.wdx".
                            strFilePath = Path.Combine(strPath, project.Name + "_" + strFileName);
                        }

                        // A missing file is always written. An existing file is rewritten only
                        // when its content differs, so an identical file is left untouched.
                        if (!File.Exists(strFilePath) || !Utility.IsFileContentTheSame(strFilePath, strContent))
                        {
                            File.WriteAllText(strFilePath, strContent);
                        }
                    }   // using (XmlWriter ...)
                }   // if (dlg.ShowDialog() == DialogResult.OK)
            }   // using (SaveFileDialog dlg ...
        }   // SaveToFile()

        public static ContextDictionary LoadFromFile(string strFilePath)
        {
            // Stays null when the file does not exist.
            ContextDictionary ctx = null;

            if (File.Exists(strFilePath))
            {
                // The true flag lets the reader detect the encoding from a byte order mark.
                using (StreamReader sr = new StreamReader(strFilePath, true))
                {
                    XmlSerializer xmlSer = CreateSerializer(typeof(ContextDictionary));
                    XmlReaderSettings xrs = new XmlReaderSettings();
                    xrs.IgnoreWhitespace = true;
                    xrs.IgnoreComments = true;
                    xrs.IgnoreProcessingInstructions = true;
                    using (XmlReader xr = XmlReader.Create(sr, xrs))
                    {
                        try
                        {
                            ctx = (ContextDictionary)xmlSer.Deserialize(xr);
                            // The running application is added after deserialization, not read
                            // from the file.
                            ctx.Add(ContextDicEntryName.ApplicationEntry, DalteRia.Application.GetApplication());
                        }
                        catch
                        {
                            // Any exception from deserializing or from adding the application
                            // entry makes the method return null instead of throwing.
                            ctx = null;
                        }   // try - catch
                    }   // using (XmlReader ...)
                }   // using (TextReader tr ...)
            }   // if (File.Exists(strFilePath))

            return ctx;
        }   // LoadFromFile()
    }
}
