using System.Xml.Serialization;

namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Template to use for a generation language.
    /// </summary>
    public class InfoTemplate : InfoBase
    {
        /// <summary>
        /// Which language is this
        /// </summary>
        public Language Language;

        /// <summary>
        /// Path to primary template to use
        /// </summary>
        public string TemplateName;
        /// <summary>
        /// Not serialized; TemplateName holds the stored, install-dir-encoded form of this path.
        /// </summary>
        [XmlIgnore]
        public string TemplateFileFullPath
        {
            get
            {
                return Utility.DecodeDalteRiaInstallDirInPath(TemplateName);
            }
            set
            {
                TemplateName = Utility.EncodeDalteRiaInstallDirInPath(value);
            }
        }
        public string TemplateExtension;

        /// <summary>
        /// Initialize class with the given language.
        /// </summary>
        public InfoTemplate(Language eGenLanguage, string strTemplateExtension)
        {
            this.Language = eGenLanguage;
            // Starts empty, meaning no template chosen. The deserializer passes a null extension.
            TemplateName = "";
            TemplateExtension = strTemplateExtension;
        }

        /// <summary>
        /// Used for deserialization
        /// </summary>
        private InfoTemplate()
            : this(Language.None, null)
        {
        }

        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="source"></param>
        protected InfoTemplate(InfoTemplate source)
            : base(source)
        {
            this.Language = source.Language;
            TemplateName = source.TemplateName;
            TemplateExtension = source.TemplateExtension;
        }

        /// <summary>
        /// Create a clone of this object
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new InfoTemplate(this);
        }
    }
}
