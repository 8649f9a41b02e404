/*
 * Describes one EDMX model binding: assembly path, model name, rowset tree definition name, POCO
 * type name and output file name. It also exposes an adaptor string that
 * HelperEDMX.GetEDMXModelAdaptor computes lazily. The adaptor is cached in m_strEdmxModelAdaptor
 * and cleared when ModelName or AssemblyFileFullPath takes a new value, so the next read
 * recomputes it. The assembly path is stored with the install directory encoded, and
 * AssemblyFileFullPath decodes it on read and encodes it on write. Because of XmlIgnore, only the
 * encoded AssemblyFilePath form reaches XML.
 */
using Edmx = DalteRia.Toolkit.Remoting.Edmx;
using System.Xml.Schema;
using System.Xml.Serialization;
using DalteRia.Wizard.Generator.Helper;

namespace DalteRia.Wizard.Generator.Info
{
    [XmlRootAttribute()]
    public class InfoEDMX : InfoBase
    {
        private string m_strAssemblyFilePath;
        public string TransRowsetTreeDefName;
        public string PocoTypeFullName;
        public string m_strModelName;
        /// <summary>
        /// Cache behind RepEDMXModelAdpator; null or empty means it must be computed again.
        /// </summary>
        private string m_strEdmxModelAdaptor = null;
        public string EFAdaptorOutputFileName;
        
        /// <summary>
        /// Chains with an empty name, so every string starts empty rather than null.
        /// </summary>
        public InfoEDMX()
            : this(string.Empty)
        { }

        public InfoEDMX(string strTransactionRstName)
        {
            TransRowsetTreeDefName = strTransactionRstName;
            EFAdaptorOutputFileName = string.Empty; 
            PocoTypeFullName = string.Empty;
            m_strAssemblyFilePath = string.Empty;
            m_strModelName = string.Empty;
            m_strEdmxModelAdaptor = string.Empty;
        }

        public InfoEDMX(Edmx.ModelSetting model)
        {
            m_strEdmxModelAdaptor = string.Empty;
            m_strAssemblyFilePath = model.AssemblyFilePath;
            m_strModelName = model.ModelName;
            TransRowsetTreeDefName = model.TransactionRowsetTreeName;
            PocoTypeFullName = model.PocoTypeFullName;
            EFAdaptorOutputFileName = string.Empty;

        }

        /// <summary>
        /// m_strEdmxModelAdaptor is copied last because assigning ModelName just above may clear
        /// it; this order lets the copy keep the source's cached adaptor.
        /// </summary>
        protected InfoEDMX(InfoEDMX source)
            : base(source)
        {
            TransRowsetTreeDefName = source.TransRowsetTreeDefName;
            EFAdaptorOutputFileName = source.EFAdaptorOutputFileName;
            ModelName = source.ModelName;
            PocoTypeFullName = source.PocoTypeFullName;
            m_strAssemblyFilePath = source.m_strAssemblyFilePath;
            m_strModelName = source.m_strModelName;
            m_strEdmxModelAdaptor = source.m_strEdmxModelAdaptor;
        }
        
        /// <summary>
        /// Reads and writes the stored, encoded path directly, leaving the adaptor cache as it is.
        /// </summary>
        public string AssemblyFilePath
        {
            get { return m_strAssemblyFilePath; }
            set { m_strAssemblyFilePath = value; }
        }
        
        [XmlIgnore]
        public string AssemblyFileFullPath
        {
            get { 
                return Utility.DecodeDalteRiaInstallDirInPath(m_strAssemblyFilePath);
            }
            set {
                // Compares against the decoded path, so assigning the same full path again keeps
                // both the stored form and the cached adaptor.
                if(value != Utility.DecodeDalteRiaInstallDirInPath(m_strAssemblyFilePath)){
                    m_strAssemblyFilePath = Utility.EncodeDalteRiaInstallDirInPath(value);
                    m_strEdmxModelAdaptor = string.Empty;
                }
            }
        }

        public string ModelName
        {
            get { 
                return m_strModelName; 
            }
            set {
                // Only an actual change clears the cache, so reassigning the same name keeps the
                // computed adaptor.
                if (value != m_strModelName) {
                    m_strModelName = value;
                    m_strEdmxModelAdaptor = string.Empty;
                }
            }
        }

        [XmlIgnore]
        public string RepEDMXModelAdpator
        {
            get {
                // If the helper returns an empty string, nothing is cached, and every later read
                // calls the helper again.
                if(string.IsNullOrEmpty(m_strEdmxModelAdaptor)){
                    m_strEdmxModelAdaptor = HelperEDMX.GetEDMXModelAdaptor(this);
                }
                return m_strEdmxModelAdaptor;
            }
        }
        

        public override object Clone()
        {
            return new InfoEDMX(this);
        }
    }
}
