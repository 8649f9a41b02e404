using System;
using System.IO;
using System.Xml.Serialization;

namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Base of the wizard's settings. Settings are cloneable and XML serializable; SaveToFile keeps
    /// them in a project folder as "&lt;type name&gt;.xml", so a later run can read them back.
    /// </summary>
    public abstract class InfoBase : ICloneable
    {
        public InfoBase()
        {
        }

        protected InfoBase(InfoBase source)
        {
        }

        public abstract object Clone();

        /// <summary>
        /// Called once the settings are read back from XML.
        /// </summary>
        public virtual void OnDeserialized()
        {
        }

        private static string GetFilePath(string strProjectFolder, Type type)
        {
            return Path.Combine(strProjectFolder, type.Name + ".xml");
        }

        public void SaveToFile(string strProjectFolder)
        {
            XmlSerializer xmlSer = new XmlSerializer(GetType());
            using (StreamWriter sw = new StreamWriter(GetFilePath(strProjectFolder, GetType())))
            {
                xmlSer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// Returns null when the project folder holds no file for T.
        /// </summary>
        public static T LoadFromFile<T>(string strProjectFolder) where T : InfoBase
        {
            T info = null;
            string strFilePath = GetFilePath(strProjectFolder, typeof(T));

            if (File.Exists(strFilePath))
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                using (StreamReader sr = new StreamReader(strFilePath))
                {
                    info = (T)xmlSer.Deserialize(sr);
                }
                info.OnDeserialized();
            }
            return info;
        }
    }
}
