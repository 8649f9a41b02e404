using System;
using System.Xml;
using System.Xml.Serialization;

namespace setup
{
    /// <summary>
    /// Delivers general purpose utility routines
    /// </summary>
	public static class Utility
	{
        /// <summary>
        /// Finds a child node by name
        /// </summary>
        /// <param name="nodes">XmlNodeList to search in</param>
        /// <param name="strName">Node name to find</param>
        /// <returns>the node or <b>null</b> if it wasn't found</returns>
		public static XmlNode FindNode(XmlNodeList nodes, string strName)
		{
			XmlNode nodeRet = null;
			foreach (XmlNode node in nodes)
			{
				if (string.Compare(node.Name, strName, true) == 0)
				{
					nodeRet = node;
					break;
				}
			}
			return nodeRet;
		}
        /// <summary>
        /// Finds a XML attribute by name
        /// </summary>
        /// <param name="elem">Element to serach in</param>
        /// <param name="strName">Name of the attribute to lookup</param>
        /// <returns>The XML Attribute. <b>null</b> if not found</returns>
		public static XmlAttribute FindAttr(XmlElement elem, string strName)
		{
			XmlAttribute nodeRet = null;
			foreach (XmlAttribute node in elem.Attributes)
			{
				if (string.Compare(node.Name, strName, true) == 0)
				{
					nodeRet = node;
					break;
				}
			}
			return nodeRet;
		}
        /// <summary>
        /// Parses a XML node containing a string
        /// </summary>
        /// <param name="nodes">XmlNodeList to search in</param>
        /// <param name="strNodeName">Node name</param>
        /// <param name="bAcceptEmpty">Accepts empty strings</param>
        /// <param name="strResult">Returned string. Trimmed (white spaces being removed before &amp; after)</param>
        /// <param name="strError">Error message</param>
        /// <returns><b>true</b> if no error was found</returns>
		public static bool ParseXmlString(XmlNodeList nodes, string strNodeName, bool bAcceptEmpty, out string strResult, out string strError)
		{
			bool bRet = false;
			strError = null;
			strResult = "";
			XmlNode node = FindNode(nodes, strNodeName);
			if (node == null)
			{
				strError = "Unable to find the node '" + strNodeName + "'";
			}
			else
			{
				strResult = node.InnerText.Trim();
				bRet = bAcceptEmpty || (strResult != "");
				if (!bRet)
				{
					strError = "The node '" + strNodeName + "' cannot be empty";
				}
			}
			return bRet;
		}
		/// <summary>
		/// Parses a XML node containing a enumeration value
		/// </summary>
        /// <param name="nodes">XmlNodeList to search in</param>
        /// <param name="strNodeName">Node name</param>
        /// <param name="eResult">Enumeration value </param>
        /// <param name="strError">Error message</param>
        /// <returns><b>true</b> if no error was found</returns>
        public static bool ParseXmlEnum<T>(XmlNodeList nodes, string strNodeName, out T eResult, out string strError) where T : struct
		{
            eResult = System.Activator.CreateInstance<T>();
			bool bRet;
			string str;
            bRet = ParseXmlString(nodes, strNodeName, false, out str, out strError);
            if (bRet)
            {
                try
                {
                    eResult = (T)Enum.Parse(typeof(T), str);
                }
                catch (Exception ex)
                {
                    strError = "Bad value '" + str + "' for node '" + strNodeName + "'";
                    bRet = false;
                }
            }
            return bRet;
		}
        /// <summary>
        /// Parses a XML node containing a valid boolean string
        /// </summary>
        /// <param name="nodes">XmlNodeList to search in</param>
        /// <param name="strAttrName">Attribtue name</param>
        /// <param name="bResult">Returned value</param>
        /// <param name="strError">Error message</param>
        /// <returns><b>true</b> if no error was found</returns>
        public static bool ParseXmlBool(XmlNodeList nodes, string strAttrName, out bool bResult, out string strError)
		{
			bResult = false;
			bool bRet;
			string str;
            bRet = ParseXmlString(nodes, strAttrName, false, out str, out strError);
            if (bRet)
            {
                try
                {
                    bResult = bool.Parse(str);
                }
                catch (Exception ex)
                {
                    strError = "Bad value '" + str + "' for node '" + strAttrName + "'";
                    bRet = false;
                }
            }
            return bRet;
		}
/// <summary>
        /// Parses a XML attribute containing a string
        /// </summary>
        /// <param name="elem">Element containing the attribute</param>
        /// <param name="strAttrName">Attribute name</param>
        /// <param name="bAcceptEmpty">Accepts empty strings</param>
        /// <param name="strResult">Returned string. Trimmed (white spaces being removed before &amp; after)</param>
        /// <param name="strError">Error message</param>
        /// <returns><b>true</b> if no error was found</returns>
        public static bool ParseXmlString(XmlElement elem, string strAttrName, bool bAcceptEmpty, out string strResult, out string strError)
		{
			bool bRet = false;
			strError = null;
			strResult = "";
			XmlAttribute node = FindAttr(elem, strAttrName);
			if (node == null)
			{
                if (!bAcceptEmpty)
                {
                    strError = "Unable to find the attribute '" + strAttrName + "'";
                }
                else
                {
                    bRet = true;
                }
			}
			else
			{
				strResult = node.InnerText.Trim();
				bRet = bAcceptEmpty || (strResult != "");
				if (!bRet)
				{
					strError = "The node '" + strAttrName + "' cannot be empty";
				}
			}
			return bRet;
		}
		/// <summary>
		/// Parses a XML attribute containing a enumeration value
		/// </summary>
        /// <param name="elem">Element containing the attribute</param>
        /// <param name="strAttrName">Attribute name</param>
        /// <param name="eResult">Result of the query. Contains an enumeration value</param>
        /// <param name="strError">Returned error</param>
        /// <returns><b>true</b> if no error was found</returns>
        public static bool ParseXmlEnum<T>(XmlElement elem, string strAttrName, out T eResult, out string strError) where T : struct
		{
			eResult = System.Activator.CreateInstance<T>();
			bool bRet;
			string str;
            bRet = ParseXmlString(elem, strAttrName, false, out str, out strError);
            if (bRet)
            {
                try
                {
                    eResult = (T)Enum.Parse(typeof(T), str);
                }
                catch (Exception ex)
                {
                    strError = "Bad value '" + str + "' for attribute '" + strAttrName + "'";
                    bRet = false;
                }
            }
            return bRet;
		}
        /// <summary>
        /// Parses a XML attribute containing a valid boolean string
        /// </summary>
        /// <param name="elem">Element containing the attribute</param>
        /// <param name="strAttrName">Attribtue name</param>
        /// <param name="bResult">Returned value</param>
        /// <param name="strError">Error message</param>
        /// <returns><b>true</b> if no error was found</returns>
        public static bool ParseXmlBool(XmlElement elem, string strAttrName, out bool bResult, out string strError)
		{
			bResult = false;
			bool bRet;
			string str;
            bRet = ParseXmlString(elem, strAttrName, false, out str, out strError);
            if (bRet)
            {
                try
                {
                    bResult = bool.Parse(str);
                }
                catch (Exception ex)
                {
                    strError = "Bad value '" + str + "' for node '" + strAttrName + "'";
                    bRet = false;
                }
            }
            return bRet;
		}
	}
}
