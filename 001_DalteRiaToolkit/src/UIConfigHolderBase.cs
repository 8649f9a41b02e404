/*
 * Keeps one XML configuration document, loads it from a file, isolated storage, a reader or a
 * ready XmlDocument, and saves it back to where it came from or to a writer. Every constructor
 * that loads something ignores load errors and then assigns through the XmlDocument setter, so the
 * document always ends up with a root element. The lookup methods work below that root. They match
 * element and attribute names without regard to case, and they can create missing elements on the
 * way. A static table from types to adaptors is shared by all instances. The static path builder
 * gives a per-company, per-product, per-version settings location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Xml;

namespace DalteRia.Toolkit
{
   public class UIConfigHolderBase
   {
      /// <summary>
      /// Static, so every holder shares it. It is filled only through RegisterAdaptor, and 64 is
      /// just the starting capacity.
      /// </summary>
      protected static Dictionary<Type, IUIConfigAdaptor> m_dictTypes;
      static UIConfigHolderBase()
      {
         m_dictTypes = new Dictionary<Type, IUIConfigAdaptor>(64);
      }

      /// <summary>
      /// Leaves m_xmlDoc null, so the FindNode methods return null until a document is assigned.
      /// </summary>
      protected UIConfigHolderBase()
      {
         m_xmlDoc = null;
         m_strFileName = null;
         m_bUseIsolatedStorage = false;
      }
      protected UIConfigHolderBase(XmlDocument xmlDoc)
         : this()
      {
         XmlDocument = xmlDoc;
      }

      /// <summary>
      /// Does not chain to this(), but sets all three fields itself. An empty name, a missing file
      /// or an unreadable file still gives an empty document, and the setter gives that document a
      /// root.
      /// </summary>
      protected UIConfigHolderBase(string strFileName, bool bUseIsolatedStorage)
      {
         m_strFileName = strFileName;

         var xmlDoc = new XmlDocument();
         // With no resolver, Load does not fetch external DTDs or entities that the document
         // refers to.
         xmlDoc.XmlResolver = null;

         m_bUseIsolatedStorage = bUseIsolatedStorage;
         if (!string.IsNullOrEmpty(strFileName))
         {
            if (m_bUseIsolatedStorage)
            {
               // Uses the same User, Domain and Assembly scope as SaveToFile, so a saved file is
               // found here again.
               using (var isfFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User
                                                               | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null))
               {
                  if (isfFile != null)
                  {
                     // The name is used as a search pattern, and a non-empty result means the file
                     // exists. OpenOrCreate therefore only opens an existing file.
                     var files = isfFile.GetFileNames(strFileName);
                     if (files.Length > 0)
                     {
                        // The stream is disposed by the StreamReader's using block.
                        var isfs = new IsolatedStorageFileStream(strFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, isfFile);
                        using (var reader = new StreamReader(isfs))
                        {
                           try
                           {
                              xmlDoc.Load(reader);
                           }
                           catch (Exception) { }
                        }
                     }
                  }
               }
            }
            else
            {
               try
               {
                  if (File.Exists(strFileName))
                  {
                     xmlDoc.Load(strFileName);
                  }
               }
               catch (Exception) { }
            }
         }

         XmlDocument = xmlDoc;
      }
      /// <summary>
      /// Reads and writes through the normal file system, not isolated storage.
      /// </summary>
      protected UIConfigHolderBase(string strFileName)
         : this(strFileName, false)
      {
      }

      /// <summary>
      /// Chains to this() and then replaces the document. A null reader or malformed XML gives a
      /// document holding only the root element.
      /// </summary>
      protected UIConfigHolderBase(TextReader reader)
         : this()
      {
         var xmlDoc = new XmlDocument();
         xmlDoc.XmlResolver = null;

         if (reader != null)
         {
            try
            {
               xmlDoc.Load(reader);
            }
            catch (Exception) { }
         }

         XmlDocument = xmlDoc;
      }
      /// <summary>
      /// Dictionary.Add throws ArgumentException if the same type is registered twice.
      /// </summary>
      public static void RegisterAdaptor(Type type, IUIConfigAdaptor adaptor)
      {
         m_dictTypes.Add(type, adaptor);
      }
      /// <summary>
      /// Returns false when no file name was given, as with the XmlDocument and TextReader
      /// constructors, or when Save throws. Opening the isolated-storage stream happens outside the
      /// try, so any exception from it reaches the caller.
      /// </summary>
      public bool SaveToFile()
      {
         bool bRet = false;
         if (!string.IsNullOrEmpty(m_strFileName))
         {
            var xmlDoc = XmlDocument;

            if (m_bUseIsolatedStorage)
            {
               using (var isfFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User
                                                               | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null))
               {
                  if (isfFile != null)
                  {
                     // FileMode.Create truncates an existing file, so the saved document replaces
                     // the old content completely.
                     var isfs = new IsolatedStorageFileStream(m_strFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, isfFile);
                     using (var writer = new StreamWriter(isfs))
                     {
                        try
                        {
                           xmlDoc.Save(writer);
                           bRet = true;
                        }
                        catch (Exception) { }
                     }
                  }
               }
            }
            else
            {
               try
               {
                  // Needs the target directory to exist already. GetConfigFileName creates it for
                  // the paths it returns.
                  xmlDoc.Save(m_strFileName);
                  bRet = true;
               }
               catch (Exception) { }
            }
         }
         return bRet;
      }
      /// <summary>
      /// Returns false if the document is null or Save throws. The writer is neither flushed nor
      /// disposed here.
      /// </summary>
      public bool SaveToWriter(TextWriter writer)
      {
         bool bRet = true;
         try
         {
            var xmlDoc = XmlDocument;
            xmlDoc.Save(writer);
         }
         catch (Exception)
         {
            bRet = false;
         }
         return bRet;
      }
      public XmlDocument XmlDocument
      {
         get { return m_xmlDoc; }
         protected set
         {
            // Every document gets a root element: one with no root element receives an empty "REP"
            // element, because FindNode and FindNodeUsingAttribute append to and search
            // DocumentElement. A null value is not accepted, since its child nodes are read.
            if (value.DocumentElement == null)
            {
               var node = value.CreateNode(XmlNodeType.Element, "REP", "");
               if (node != null)
               {
                  value.AppendChild(node);
               }
            }
            m_xmlDoc = value;
         }
      }

      /// <summary>
      /// Replaces each invalid file-name character, and each space, with '_'. For example, "My
      /// Co/Ltd" becomes "My_Co_Ltd".
      /// </summary>
      private static string ValidatePath(string strPath)
      {
         char[] chNotAllowed = Path.GetInvalidFileNameChars();
         foreach (char ch in chNotAllowed)
         {
            strPath = strPath.Replace(ch, '_');
         }

         strPath = strPath.Replace(' ', '_');

         return strPath;
      }
      public static string GetConfigFileName(Assembly assemblyExe, string strBaseName)
      {
         string strFileName;
         string strCompany;
         string strProduct;
         string strVersion;

         object[] objCheck = assemblyExe.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
         if (objCheck != null && objCheck.Length > 0)
         {
            strCompany = ((AssemblyCompanyAttribute)objCheck[0]).Company;
            if (strCompany != null)
            {
               strCompany = strCompany.Trim();
            }
         }
         else
         {
            strCompany = null;
         }

         // An empty or missing company becomes "ACME". The fallback is not passed through
         // ValidatePath.
         if (string.IsNullOrEmpty(strCompany))
         {
            strCompany = "ACME";
         }
         else
         {
            strCompany = ValidatePath(strCompany);
         }

         objCheck = assemblyExe.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
         if (objCheck != null && objCheck.Length > 0)
         {
            strProduct = ((AssemblyProductAttribute)objCheck[0]).Product;
            if (strProduct != null)
            {
               strProduct = strProduct.Trim();
            }
         }
         else
         {
            strProduct = null;
         }

         // Only a missing attribute falls back to the assembly name. A blank product trims to "",
         // and Path.Combine then adds no folder for it.
         if (strProduct == null)
         {
            strProduct = assemblyExe.GetName().Name;
         }
         strProduct = ValidatePath(strProduct);

         System.Version ver = assemblyExe.GetName().Version;
         strVersion = string.Format("{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);

         // A base name without a dot gets ".cfg". A name that already has a dot keeps its
         // extension. The check runs before validation.
         if (strBaseName.IndexOf('.') == -1)
         {
            strBaseName += ".cfg";
         }
         strBaseName = ValidatePath(strBaseName);

         strFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
         strFileName = Path.Combine(strFileName, strCompany);
         strFileName = Path.Combine(strFileName, strProduct);
         strFileName = Path.Combine(strFileName, strVersion);
         if (!Directory.Exists(strFileName))
         {
            Directory.CreateDirectory(strFileName);
         }
         strFileName = Path.Combine(strFileName, strBaseName);

         return strFileName;
      }
      /// <summary>
      /// Matches names by comparing their uppercase forms and returns the first match, or null if
      /// there is none. The node must have an Attributes collection, as elements do.
      /// </summary>
      public string GetNodeAttribute(XmlNode node, string strName)
      {
         string strNodeValue = null;
         strName = strName.ToUpper();
         foreach (XmlAttribute attrNode in node.Attributes)
         {
            if (attrNode.Name.ToUpper() == strName)
            {
               strNodeValue = attrNode.Value;
               break;
            }
         }
         return strNodeValue;
      }
      /// <summary>
      /// An empty or missing attribute returns the default. bool.TryParse accepts "True" or "false"
      /// in any case, so "yes" also gives the default.
      /// </summary>
      public bool GetNodeAttribute(XmlNode node, string strName, bool bDefaultValue)
      {
         bool bNodeValue = bDefaultValue;
         string strNodeValue = GetNodeAttribute(node, strName);
         if (strNodeValue != null && strNodeValue.Length > 0)
         {
            if (!bool.TryParse(strNodeValue, out bNodeValue))
            {
               bNodeValue = bDefaultValue;
            }
         }
         return bNodeValue;
      }
      /// <summary>
      /// Parsing uses the current culture, as does the int overload of SetNodeAttribute. Text such
      /// as "12px" returns the default.
      /// </summary>
      public int GetNodeAttribute(XmlNode node, string strName, int iDefaultValue)
      {
         int iNodeValue = iDefaultValue;
         string strNodeValue = GetNodeAttribute(node, strName);
         if (strNodeValue != null && strNodeValue.Length > 0)
         {
            if (!int.TryParse(strNodeValue, out iNodeValue))
            {
               iNodeValue = iDefaultValue;
            }
         }
         return iNodeValue;
      }
      /// <summary>
      /// Both double.TryParse here and dVal.ToString in the setter use the current culture. A value
      /// written under one culture may therefore not parse under another, and then the default
      /// comes back.
      /// </summary>
      public double GetNodeAttribute(XmlNode node, string strName, double dDefaultValue)
      {
         double dNodeValue = dDefaultValue;
         string strNodeValue = GetNodeAttribute(node, strName);
         if (strNodeValue != null && strNodeValue.Length > 0)
         {
            if (!double.TryParse(strNodeValue, out dNodeValue))
            {
               dNodeValue = dDefaultValue;
            }
         }
         return dNodeValue;
      }
      /// <summary>
      /// An existing attribute keeps its original spelling and only gets the new value. A new
      /// attribute is created with the uppercased name, so "Width" becomes WIDTH. Creating one
      /// needs m_xmlDoc to be set.
      /// </summary>
      public void SetNodeAttribute(XmlNode node, string strName, string strVal)
      {
         bool bFound = false;
         strName = strName.ToUpper();
         foreach (XmlAttribute attrNode in node.Attributes)
         {
            if (attrNode.Name.ToUpper() == strName)
            {
               attrNode.Value = strVal;
               bFound = true;
               break;
            }
         }
         if (!bFound)
         {
            XmlAttribute attrNew = m_xmlDoc.CreateAttribute(strName);
            attrNew.Value = strVal;
            node.Attributes.Append(attrNew);
         }
      }
      public void SetNodeAttribute(XmlNode node, string strName, bool bVal)
      {
         SetNodeAttribute(node, strName, bVal.ToString());
      }
      public void SetNodeAttribute(XmlNode node, string strName, int iVal)
      {
         SetNodeAttribute(node, strName, iVal.ToString());
      }
      public void SetNodeAttribute(XmlNode node, string strName, double dVal)
      {
         SetNodeAttribute(node, strName, dVal.ToString());
      }

      /// <summary>
      /// A null node means the search runs over the root's children. New elements are named in
      /// uppercase and appended last. The method returns null when nothing matches and
      /// bCreateIfNotFound is false.
      /// </summary>
      public XmlNode FindNode(XmlNode node, string strName, bool bCreateIfNotFound)
      {
         XmlNode foundNode = null;

         if (m_xmlDoc != null)
         {
            strName = strName.ToUpper();
            var nodes = node == null ? m_xmlDoc.DocumentElement.ChildNodes : node.ChildNodes;
            foreach (XmlNode childNode in nodes)
            {
               if (childNode.Name.ToUpper() == strName)
               {
                  foundNode = childNode;
                  break;
               }
            }
            if (foundNode == null && bCreateIfNotFound)
            {
               foundNode = m_xmlDoc.CreateNode(XmlNodeType.Element, strName, "");
               if (node == null)
               {
                  m_xmlDoc.DocumentElement.AppendChild(foundNode);
               }
               else
               {
                  node.AppendChild(foundNode);
               }
            }
         }
         return foundNode;
      }
      /// <summary>
      /// The element name is compared without regard to case, but the attribute value must match
      /// exactly, case included. A child without the attribute matches only when strAttrValue is
      /// null.
      /// </summary>
      public XmlNode FindNodeUsingAttribute(XmlNode node, string strName, string strAttrName, string strAttrValue, bool bCreateIfNotFound)
      {
         XmlNode foundNode = null;

         if (m_xmlDoc != null)
         {
            strName = strName.ToUpper();
            var nodes = node == null ? m_xmlDoc.DocumentElement.ChildNodes : node.ChildNodes;
            foreach (XmlNode childNode in nodes)
            {
               if (childNode.Name.ToUpper() == strName)
               {
                  if (GetNodeAttribute(childNode, strAttrName) == strAttrValue)
                  {
                     foundNode = childNode;
                     break;
                  }
               }
            }

            if (foundNode == null && bCreateIfNotFound)
            {
               foundNode = m_xmlDoc.CreateNode(XmlNodeType.Element, strName, "");
               // The new element gets its identifying attribute before it is attached, so a
               // repeated lookup finds it.
               SetNodeAttribute(foundNode, strAttrName, strAttrValue);
               if (node == null)
               {
                  m_xmlDoc.DocumentElement.AppendChild(foundNode);
               }
               else
               {
                  node.AppendChild(foundNode);
               }
            }
         }

         return foundNode;
      }
      /// <summary>
      /// Follows a chain of (name, node) entries. Entry 0 must carry the start node; if that node
      /// is null, the loop never runs and the result is null. Each later entry with a null node is
      /// looked up with FindNode under the previous node. When found, it is written back into the
      /// list, so later calls reuse it. The walk stops at the first entry it cannot resolve and
      /// returns null. An empty list throws.
      /// </summary>
      protected XmlNode GetParentNode(List<Tuple<string, XmlNode>> parentNodes, bool bCreateIfNotFound)
      {
         XmlNode prevNode = null;
         int i;
         int iCount = parentNodes.Count;
         prevNode = parentNodes[0].Item2;
         for (i = 1; i < iCount && prevNode != null; ++i)
         {
            var curItem = parentNodes[i];
            if (curItem.Item2 == null)
            {
               prevNode = FindNode(prevNode, curItem.Item1, bCreateIfNotFound);
               if (prevNode != null)
               {
                  curItem = new Tuple<string, XmlNode>(curItem.Item1, prevNode);
                  parentNodes[i] = curItem;
               }
            }
            else
            {
               prevNode = curItem.Item2;
            }
         }
         return prevNode;
      }

      protected XmlDocument m_xmlDoc;
      /// <summary>
      /// Null for holders built from a document or a reader, so SaveToFile returns false for them.
      /// </summary>
      protected string m_strFileName;
      /// <summary>
      /// Chooses where SaveToFile writes: isolated storage when true, the file system when false.
      /// </summary>
      protected bool m_bUseIsolatedStorage;
   }
}
