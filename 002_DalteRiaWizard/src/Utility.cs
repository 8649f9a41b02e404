/*
 * Provides static helpers for a wizard that works against the Rep++ toolkit and Visual Studio's
 * EnvDTE model: it lists rowset and rowset-tree names, gets or resets the toolkit Application
 * singleton, finds or creates XML nodes, and reads and writes current-user registry values. It
 * also loads generator settings from TypedConfig.xml inside a project folder, and copies files or
 * directory trees with a replace policy, optionally adding them to a project. Logger, at the end,
 * either writes timestamped lines to a log file or shows a message box when no file is open, and
 * several helpers report failures through it instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using EnvDTE;

using DalteRia.Toolkit;
using DalteRia.Wizard.Generator.Info;
using Language = DalteRia.Wizard.Generator.Info.Language;

namespace DalteRia.Wizard
{
	public static class Utility
	{

		#region Rowset and RowsetTree

		/// <summary>
		/// Default folder name used by ExtractModelConfigInfo when the caller passes a null or
		/// empty folder name.
		/// </summary>
		public const string TypedInstancesFolderName = "Models";
		public const string TypedInstancesFolderNameOld = "TypedInstances";		// FOR BACKWARD COMPATIBILITY

		/// <summary>
		/// Looked up as a child item of the models folder; its absence means every setting falls
		/// back to defaults.
		/// </summary>
		private const string TYPED_INST_CONFIG_NAME = "TypedConfig.xml";

		/// <summary>
		/// Keeps RowsetDefs order and skips any name starting with "$"; the list is presized to the
		/// full count, so skipped names just leave spare capacity.
		/// </summary>
		public static string[] GetRowsetNameList(Application app)
		{
		    List<string> list = new List<string>(app.RowsetDefs.Count);

            foreach (RowsetDef rsDef in app.RowsetDefs)
		    {
		        string strName = rsDef.Name;
                if (!strName.StartsWith("$"))
                    list.Add(strName);
		    }

		    return list.ToArray();
		}

		/// <summary>
		/// Depth-first, pre-order walk: a node's name is added before its children's. Example:
		/// nodes A (child B) and C give A, B, C.
		/// </summary>
		private static void GetRowsetNameList(RowsetTreeDefNodes arrNode, ref ArrayList arrRowsetName)
		{
			foreach (RowsetTreeDefNode defNode in arrNode)
			{
				arrRowsetName.Add(defNode.RowsetDef.Name);

				if (defNode.Nodes.Count > 0)
				{
					GetRowsetNameList(defNode.Nodes, ref arrRowsetName);
				}
			}
		}

		/// <summary>
		/// A tree with no nodes yields an empty array, not null.
		/// </summary>
		public static string[] GetRowsetNameList(RowsetTreeDef rowsetTreeDef)
		{
			ArrayList arrayList = new ArrayList();
			GetRowsetNameList(rowsetTreeDef.Nodes, ref arrayList);
			string[] strTab = new string[arrayList.Count];
			arrayList.CopyTo(strTab);
			return strTab;
		}

        public static string[] GetRowsetTreeNameList(Application app)
        {
            List<string> list = new List<string>(app.RowsetTreeDefs.Count);

            foreach (RowsetTreeDef itemRTDef in app.RowsetTreeDefs)
            {
                string strName = itemRTDef.Name;
                // Same "$" prefix filter as the rowset list above.
                if (!strName.StartsWith("$"))
                    list.Add(strName);
            }

            return list.ToArray();
        }


        #endregion



        #region Rep++ app

        /// <summary>
        /// Reuses the process-wide Application when it matches the given system, program,
        /// connection, user, password and language; otherwise resets it. Returns null when Init
        /// fails, so callers must check the result.
        /// </summary>
        public static Application GetApplication(string strSysName, string strProgName, string strConnName, string strDataConnName,
												 string strUserName, string strPwd, LanguageCode eLang, bool bForceReset)
		{
			Application app = Application.GetApplication();
			if (app != null)
			{
				if (bForceReset || !app.IsThisInstance(strSysName, strProgName, strConnName, strUserName, strPwd, eLang, 4096))
				{
					// bForceReset resets even a matching instance, forcing the Init below to run
					// again.
					Application.Reset();
				}
			}
			else
			{
				app = Application.Create();
			}

			if (!app.IsProgramStarted())
			{
                // Any nonzero return from Init is treated as failure.
                if (app.Init(strSysName, strProgName, strConnName, strDataConnName, strUserName, strPwd, eLang) != 0)
				{
					Logger.LogMessage("Unable to initialize the Rep++ Application.");
					// Reset before returning null so a half-initialized instance is not reused by
					// the next call.
					Application.Reset();
					app = null;
				}

			}

			return app;
		}

		#endregion

		#region XML Management

		/// <summary>
		/// Returns the first child of node (or of the document when node is null) whose name
		/// matches strName ignoring case; if none matches, a new element is appended and returned.
		/// With a non-null xmlDoc the result is never null; with a null xmlDoc it is null.
		/// </summary>
		public static XmlNode FindXmlNode(XmlDocument xmlDoc, XmlNode node, string strName)
		{
			XmlNode searchedNode = null;
			if (xmlDoc != null)
			{
				// Lowercased once, so the new element created below is also named in lowercase
				// whatever case the caller used.
				strName = strName.ToLower();
				XmlNodeList nodeList = node == null ? xmlDoc.ChildNodes : node.ChildNodes;

				foreach (XmlNode childNode in nodeList)
				{
					if (childNode.Name.ToLower() == strName)
					{
						searchedNode = childNode;
						break;
					}
				}


				if (searchedNode == null)
				{
					searchedNode = xmlDoc.CreateNode(XmlNodeType.Element, strName, "");
					if (node == null)
					{
						// With no parent node, the new element goes under the document's first
						// child.
						xmlDoc.ChildNodes[0].AppendChild(searchedNode);
					}
					else
					{
						node.AppendChild(searchedNode);
					}
				}
			}

			return searchedNode;
		}

		/// <summary>
		/// Like the overload above, but a child matches only if its name matches ignoring case and
		/// the attribute strAttrName (lowercased) has exactly strAttrValue, compared with case. A
		/// created element carries no attribute, so a caller needing a later lookup to find it must
		/// set the attribute itself.
		/// </summary>
		public static XmlNode FindXmlNode(XmlDocument xmlDoc, XmlNode node, string strNodeName, string strAttrName, string strAttrValue)
		{
			XmlNode searchedNode = null;
			if (xmlDoc != null)
			{
				strNodeName = strNodeName.ToLower();
				strAttrName = strAttrName.ToLower();

				XmlNodeList nodeList = node == null ? xmlDoc.ChildNodes : node.ChildNodes;

				foreach (XmlNode childNode in nodeList)
				{
					if (childNode.Name.ToLower() == strNodeName)
					{
						// The indexer is given the lowercased attribute name, so an attribute
						// written with capitals is not found here.
						XmlAttribute xmlAttr = childNode.Attributes[strAttrName];
						if (xmlAttr != null && xmlAttr.Value == strAttrValue)
						{
							searchedNode = childNode;
							break;
						}
					}
				}


				if (searchedNode == null)
				{
					searchedNode = xmlDoc.CreateNode(XmlNodeType.Element, strNodeName, "");
					if (node == null)
					{
						xmlDoc.ChildNodes[0].AppendChild(searchedNode);
					}
					else
					{
						node.AppendChild(searchedNode);
					}
				}
			}

			return searchedNode;
		}

		/// <summary>
		/// Looks the attribute up by exact name in the empty namespace and returns strDefValue when
		/// it is absent; an attribute present with an empty value returns "" and not the default.
		/// </summary>
		public static string GetXmlNodeAttributeValue(XmlNode xmlNode, string strAttrName, string strDefValue)
		{
			string strValue = null;

			XmlNode nodeValue = xmlNode.Attributes.GetNamedItem(strAttrName, "");
			if (nodeValue != null)
			{
				strValue = nodeValue.Value;
			}
			else
			{
				strValue = strDefValue;
			}
			return strValue;
		}

		public static string GetXmlNodeAttributeValue(XmlNode xmlNode, string strAttrName)
		{
			// The "" default lets callers apply ToLower or similar to the result without a null
			// check.
			return Utility.GetXmlNodeAttributeValue(xmlNode, strAttrName, "");
		}

		/// <summary>
		/// Reads from HKEY_CURRENT_USER; a missing key or missing value both give string.Empty. The
		/// key is closed in finally even if GetValue throws.
		/// </summary>
		public static string GetRegistryKeyValue(string strKey, string strName)
		{
			string strValue = string.Empty;
			RegistryKey regKey = null;
			try
			{
				regKey = Registry.CurrentUser.OpenSubKey(strKey);
				if (regKey != null)
				{
					// Non-string registry values come back as their ToString text.
					strValue = regKey.GetValue(strName, string.Empty).ToString();
				}
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			return strValue;
		}

		/// <summary>
		/// Opens the current-user key writable, creating it if needed, then writes strValue as a
		/// string value; the key is closed in finally even when SetValue throws.
		/// </summary>
		public static void SetRegistryKeyValue(string strKey, string strName, string strValue)
		{
			RegistryKey regKey = null;
			try
			{
				// Ouvre la cl d'enregistrement (si elle existe)
				regKey = Registry.CurrentUser.OpenSubKey(strKey, true);
				if (regKey == null)
				{
					// si cette cl n'existe pas, il faut la crer
					regKey = Registry.CurrentUser.CreateSubKey(strKey);
				}

				if (regKey != null)
				{
					regKey.SetValue(strName, strValue);
				}
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}
		}

		/// <summary>
		/// Every out parameter is first set to an empty string or null, so a null path, a missing
		/// file or any load or parse error leaves those defaults. Once the file loads, attribute
		/// defaults apply: RTC, RC, rs, fld, poco and sta for the prefixes, "" for namespaces and
		/// base classes.
		/// </summary>
		public static void ExtractConfigInfo(string strConfigFullPath,
											out string strRowsetTreeClassPrefix, out string strRowsetClassPrefix,
											out string strRowsetPropertyPrefix, out string strFldPropertyPrefix,
											out string strNameSpace, out string strSecondTiersNameSpace, out string strRootNameSpace,
											out string strRowsetTreeBaseClass, out string strRowsetBaseClass,
											out string strPOCOClassPrefix, out string strPOCOFldPropertyPrefix, out string strPOCOFldStatePropertyPrefix,
											out bool? bGenTI, out bool? bGenWS, out bool? bUseDataContract,
											out PocoPropertyType? ePocoPropertyType,
											out GenerationTiers? eGenerationTiers,
											out TIArchitectureType? eArchitectureType)
		{
			strRowsetTreeClassPrefix = string.Empty;
			strRowsetClassPrefix = string.Empty;
			strRowsetPropertyPrefix = string.Empty;
			strFldPropertyPrefix = string.Empty;
			strNameSpace = string.Empty;
			strSecondTiersNameSpace = string.Empty;
			strPOCOClassPrefix = string.Empty;
			strPOCOFldPropertyPrefix = string.Empty;
			strPOCOFldStatePropertyPrefix = string.Empty;
			strRootNameSpace = string.Empty;
			strRowsetTreeBaseClass = string.Empty;
			strRowsetBaseClass = string.Empty;
			strPOCOClassPrefix = string.Empty;
			bGenTI = default(bool?);
			bGenWS = default(bool?);
            bUseDataContract = default(bool?);
			ePocoPropertyType = default(PocoPropertyType?);
			eGenerationTiers = default(GenerationTiers?);
			eArchitectureType = default(TIArchitectureType?);

            // A null path is how ExtractModelConfigInfo signals that no config file was found.
            if (strConfigFullPath != null)
            {
                // Any exception is swallowed. Values assigned before the failing line keep their
                // parsed values; later ones stay at the defaults set above.
                try
                {
                    // Load config file
                    using (StreamReader streamReader = new StreamReader(strConfigFullPath))
                    {
                        XmlDocument xmlConfig = new XmlDocument();
                        xmlConfig.Load(streamReader);
                        XmlNode rootNode = xmlConfig.DocumentElement;
                        strRowsetTreeClassPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "RowsetTreeClassPrefix", "RTC");
                        strRowsetClassPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "RowsetClassPrefix", "RC");
                        strRowsetPropertyPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "RowsetPropPrefix", "rs");
                        strFldPropertyPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "FieldPropPrefix", "fld");
                        strNameSpace = Utility.GetXmlNodeAttributeValue(rootNode, "NameSpace");
                        strSecondTiersNameSpace = Utility.GetXmlNodeAttributeValue(rootNode, "SecondTiersNameSpace");
                        strRootNameSpace = Utility.GetXmlNodeAttributeValue(rootNode, "RootNameSpace");
                        strRowsetTreeBaseClass = Utility.GetXmlNodeAttributeValue(rootNode, "RowsetTreeBaseClass");
                        strRowsetBaseClass = Utility.GetXmlNodeAttributeValue(rootNode, "RowsetBaseClass");

                        strPOCOClassPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "POCOClassPrefix", "poco");
                        strPOCOFldPropertyPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "POCOFieldPropPrefix");
                        strPOCOFldStatePropertyPrefix = Utility.GetXmlNodeAttributeValue(rootNode, "POCOFieldStatePropPrefix", "sta");


                        string strValue = Utility.GetXmlNodeAttributeValue(rootNode, "GenerateTI");
                        // True only for "true" in any case; a missing attribute gives "", so the
                        // result is false rather than null once the file has loaded.
                        bGenTI = (new Nullable<bool>(strValue.ToLower() == "true"));

                        strValue = Utility.GetXmlNodeAttributeValue(rootNode, "GenerateWSStruct");
                        bGenWS = (new Nullable<bool>(strValue.ToLower() == "true"));

                        strValue = Utility.GetXmlNodeAttributeValue(rootNode, "UseDataContract");
                        bUseDataContract = (new Nullable<bool>(strValue.ToLower() == "true"));

                        strValue = Utility.GetXmlNodeAttributeValue(rootNode, "PocoPropertyType", "0");
                        // The attribute is parsed as an integer and cast to the enum without a
                        // range check. A non-numeric value makes int.Parse throw, which the catch
                        // swallows, leaving this and the remaining outputs at null.
                        ePocoPropertyType = (new Nullable<PocoPropertyType>((PocoPropertyType)int.Parse(strValue)));

                        strValue = Utility.GetXmlNodeAttributeValue(rootNode, "GenerationTiers", "1");
                        // Example: no GenerationTiers attribute gives "1", so eGenerationTiers
                        // becomes (GenerationTiers)1.
                        eGenerationTiers = (new Nullable<GenerationTiers>((GenerationTiers)int.Parse(strValue)));

                        strValue = Utility.GetXmlNodeAttributeValue(rootNode, "TIArchitectureType", "0");
                        eArchitectureType = (new Nullable<TIArchitectureType>((TIArchitectureType)int.Parse(strValue)));
                    }
                }
                catch
                {
                }
            }
		}

		/// <summary>
		/// Finds the config file inside the project's models folder and delegates parsing to
		/// ExtractConfigInfo. A null project, a missing folder or a missing file leaves the path
		/// null, so every output takes ExtractConfigInfo's defaults.
		/// </summary>
		public static void ExtractModelConfigInfo(Project proj, string strTIFolderName,
										out string strRowsetTreeClassPrefix, out string strRowsetClassPrefix,
										out string strRowsetPropertyPrefix, out string strFldPropertyPrefix,
										out string strNameSpace, out string strSecondTiersNameSpace, out string strRootNameSpace,
										out string strRowsetTreeBaseClass, out string strRowsetBaseClass,
										out string strPOCOClassPrefix, out string strPOCOFldPropertyPrefix, out string strPOCOFldStatePropertyPrefix,
										out bool? bGenTI, out bool? bGenWS, out bool? bUseDataContract,
										out PocoPropertyType? ePocoPropertyType,
										out GenerationTiers? eGenerationTiers,
										out TIArchitectureType? eArchitectureType)
		{
			string strConfigFullPath = null;

			if (proj != null)
			{
				ProjectItem typedInstFolder;
				// Null or empty falls back to "Models"; the older TypedInstances name is used only
				// if the caller passes it.
				strTIFolderName = string.IsNullOrEmpty(strTIFolderName) ? TypedInstancesFolderName : strTIFolderName;
				typedInstFolder = Generator.Helper.HelperDTE.FindProjectItem(proj, strTIFolderName );
				// If the folder is not found, the dereference below throws and is swallowed,
				// leaving the path null.
				try
				{
					if (typedInstFolder.ProjectItems.Item(TYPED_INST_CONFIG_NAME) != null)
					{
						// FileNames(short) is read through reflection with index 0, which gives the
						// folder's path on disk.
						strConfigFullPath = (string)typedInstFolder.GetType().InvokeMember(
							"FileNames", global::System.Reflection.BindingFlags.GetProperty, null, typedInstFolder, new Object[] { (short)0 });
						strConfigFullPath = Path.Combine(strConfigFullPath, TYPED_INST_CONFIG_NAME);
					}
				}
				catch
				{
				}
			}

			Utility.ExtractConfigInfo(strConfigFullPath,
						out strRowsetTreeClassPrefix, out strRowsetClassPrefix,
						out strRowsetPropertyPrefix, out strFldPropertyPrefix,
						out strNameSpace, out strSecondTiersNameSpace, out strRootNameSpace,
						out strRowsetTreeBaseClass, out strRowsetBaseClass,
						out strPOCOClassPrefix, out strPOCOFldPropertyPrefix, out strPOCOFldStatePropertyPrefix,
						out bGenTI, out bGenWS, out bUseDataContract,
						out ePocoPropertyType,
						out eGenerationTiers, out eArchitectureType);
		}

		#endregion

		#region Files management

		/// <summary>
		/// Does nothing when the directory already exists.
		/// </summary>
		public static void EnsureFolderExists(string strPath)
		{
			if (!Directory.Exists(strPath))
			{
				Directory.CreateDirectory(strPath);
			}
		}

		/// <summary>
		/// Creates the parent directory of a file path, not the file itself.
		/// </summary>
		public static void EnsureFileFolderExists(string strFileFullPath)
		{
			string strPath = Path.GetDirectoryName(strFileFullPath);
			if (!Directory.Exists(strPath))
			{
				Directory.CreateDirectory(strPath);
			}

		}

		/// <summary>
		/// Throws on null content; returns false when the file does not exist, and otherwise
		/// compares the whole file text with strContent ordinally, so any difference in case or
		/// line endings counts.
		/// </summary>
		public static bool IsFileContentTheSame(string strFileName, string strContent)
		{
			bool bIsTheSame = false;

			if (strContent == null)
			{
				throw new ArgumentNullException("strContent");
			}

			if (System.IO.File.Exists(strFileName))
			{
				string strCurrentContent = System.IO.File.ReadAllText(strFileName);
				bIsTheSame = strContent.Equals(strCurrentContent);
			}
			return bIsTheSame;
		}

		/// <summary>
		/// Compares byte by byte in 2048-byte chunks after a length check. Both files must exist,
		/// since FileMode.Open throws otherwise. Two empty files compare equal.
		/// </summary>
		public static bool AreFilesTheSame(string strFileName1, string strFileName2)
		{
			const int BYTES_TO_READ = 2048;
			bool bIsTheSame = true;

			using (FileStream fs1 = new FileStream(strFileName1, FileMode.Open, FileAccess.Read))
			using (FileStream fs2 = new FileStream(strFileName2, FileMode.Open, FileAccess.Read))
			{
				// Different lengths settle the answer without reading any data.
				if (fs1.Length != fs2.Length)
				{
					bIsTheSame = false;
				}
				else
				{
					byte[] arrByteFile1 = new byte[BYTES_TO_READ];
					byte[] arrByteFile2 = new byte[BYTES_TO_READ];

					int nBytesReadFile1;
					int nBytesReadFile2;

					// The loop ends on the first mismatching chunk or when both reads return 0 at
					// the end of the files.
					do
					{
						// Read 2k byte from the two file
						nBytesReadFile1 = fs1.Read(arrByteFile1, 0, BYTES_TO_READ);
						nBytesReadFile2 = fs2.Read(arrByteFile2, 0, BYTES_TO_READ);

						// Test the number of read byte
						if (nBytesReadFile1 != nBytesReadFile2)
						{
							bIsTheSame = false;
						}
						else if (nBytesReadFile1 != 0)
						{
							// Both buffers have the same count here, and bytes past that count
							// were equal in the previous pass, so comparing whole buffers is
							// enough.
							bIsTheSame = arrByteFile1.SequenceEqual(arrByteFile2);
						}
					} while (bIsTheSame && nBytesReadFile1 != 0);

				}
			}

			return bIsTheSame;
		}

		/// <summary>
		/// Copies only when the destination is missing or when the replace mode allows it and the
		/// contents differ. Errors are logged, not thrown.
		/// </summary>
		public static void CopyFile(string strSrcFullFileName, string strDestFullFileName, ReplacingMode eReplaceMode)
		{
			bool bCopyFile = false;

			try
			{
				if (!System.IO.File.Exists(strDestFullFileName))
				{
					bCopyFile = true;
				}
				else
				{
					// AskBeforeReplace prompts only when the contents differ; ReplaceWithoutPrompt
					// overwrites only when they differ. With any other mode an existing
					// destination is left untouched.
					switch (eReplaceMode)
					{

						case ReplacingMode.AskBeforeReplace:
							{
								if (!AreFilesTheSame(strSrcFullFileName, strDestFullFileName))
								{
									if (System.Windows.Forms.MessageBox.Show(
																		"The file " + strDestFullFileName +
																		" already exists.\r\nDo you want ro replace it?",
																		"Rep++ Wizard",
																		System.Windows.Forms.MessageBoxButtons.YesNo,
																		System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
									{
										bCopyFile = true;
									}
								}
								break;
							}

						case ReplacingMode.ReplaceWithoutPrompt:
							{
								if (!Utility.AreFilesTheSame(strSrcFullFileName, strDestFullFileName))
								{
									bCopyFile = true;
								}

								break;
							}
					}
				}

				if (bCopyFile)
				{
					System.IO.File.Copy(strSrcFullFileName, strDestFullFileName, true);
					// Clears the read-only flag the copy may carry over from the source, so later
					// runs can overwrite the file.
					System.IO.File.SetAttributes(strDestFullFileName, System.IO.File.GetAttributes(strDestFullFileName) & ~FileAttributes.ReadOnly);
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(ex.Message);
			}
		}

		/// <summary>
		/// Throws when the source directory is missing and creates the destination if needed. For
		/// each pattern, matching files are copied and, when a project is given, added to it;
		/// matching subdirectories are descended into when bRecursive is set.
		/// </summary>
		private static void CopyDirectory(string strSrcDir, string strSearchPattern, string strDestDir, EnvDTE.Project project, ReplacingMode eReplaceMode, bool bRecursive)
		{
            if (!Directory.Exists(strSrcDir))
            {
                throw (new Exception(string.Format("The directory '{0} doesn't exist", strSrcDir)));
            }

            if (!Directory.Exists(strDestDir))
            {
                EnsureFolderExists(strDestDir);
            }

			// Example: "*.cs;*.resx" gives two passes over the source, one per pattern.
			string[] arrStrPatterns = strSearchPattern.Split(';');
			string strFileName;
			string strDest;
			string strPattern;
			string strSrc;

			foreach (string strPattern2 in arrStrPatterns)
			{
				strPattern = strPattern2;
				// Copy Files
				string[] arrStrSrcEntries = Directory.GetFileSystemEntries(strSrcDir, strPattern);
				// GetFileSystemEntries returns directories too, so a subdirectory is visited only
				// when its own name matches the pattern.
				foreach (string strSrcEntry in arrStrSrcEntries)
				{
					strSrc = strSrcEntry;
					// Copy file
					strFileName = System.IO.Path.GetFileName(strSrc);
					strDest = System.IO.Path.Combine(strDestDir, strFileName);
					if (System.IO.File.Exists(strSrc))
					{
						CopyFile(strSrc, strDest, eReplaceMode);
						if (project != null)
						{
							// AddFromFile is called even when CopyFile skipped the copy, so an
							// existing destination file is still added to the project.
							project.ProjectItems.AddFromFile(strDest);
						}

					}
					else if (bRecursive && Directory.Exists(strSrc))
					{
						if (!Directory.Exists(strDest))
						{
							Directory.CreateDirectory(strDest);
						}

						// The call for a subdirectory passes the same project, so files found
						// below the top level are also added to the project.
						CopyDirectory(strSrc, strSearchPattern, strDest, project, eReplaceMode, bRecursive);
					}
				}

			}
		}


		/// <summary>
		/// File-system-only copy: passes a null project, so nothing is added to a project.
		/// </summary>
		public static void CopyDirectory(string strSrcDir, string strSearchPattern, string strDestDir, ReplacingMode eReplaceMode, bool bRecursive)
		{
			Utility.CopyDirectory(strSrcDir, strSearchPattern, strDestDir, null, eReplaceMode, bRecursive);
		}

		/// <summary>
		/// Same copy, but each copied file is also added to the given project.
		/// </summary>
		public static void CopyDirectoryToProject(EnvDTE.Project project, string strSrcDir, string strSearchPattern, string strDestDir, ReplacingMode eReplaceMode, bool bRecursive)
		{
			Utility.CopyDirectory(strSrcDir, strSearchPattern, strDestDir, project, eReplaceMode, bRecursive);
		}

		#endregion




		/// <summary>
		/// Only the UI culture's two-letter code matters: "fr" (for example fr-CA) gives French,
		/// and every other culture gives English.
		/// </summary>
		public static LanguageCode GetDalteRiaLanguageFromCulture()
		{
			LanguageCode eLang;
			System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
			eLang = ci.TwoLetterISOLanguageName == "fr" ? LanguageCode.French : LanguageCode.English;
			return eLang;
		}

		/// <summary>
		/// Returns the extension without a leading dot; any other language gives "".
		/// </summary>
		public static string GetLanguageExtension(Language eLanguage)
		{
			string strExtension;
			switch (eLanguage)
			{
				case DalteRia.Wizard.Generator.Info.Language.CSharp:
					strExtension = "cs";
					break;
				case DalteRia.Wizard.Generator.Info.Language.VBasic:
					strExtension = "vb";
					break;
				default:
					strExtension = "";
					break;
			}
			return strExtension;
		}

	

		/// <summary>
		/// Replaces the install directory with the $DalteRiaInstallDir$ token, so a saved path works
		/// with another install location.
		/// </summary>
		internal static string EncodeDalteRiaInstallDirInPath(string strPath)
		{
			string strEncodedPath;
			string strInstallDir = DalteRia.Toolkit.Util.GetRepInstallDir();
			// The install directory is searched for ignoring case anywhere in the path; paths
			// without it are returned unchanged.
			if (strPath.IndexOf(strInstallDir, StringComparison.OrdinalIgnoreCase) == -1)
			{
				strEncodedPath = strPath;
			}
			else
			{
				// Example: install dir C:\R and path C:\R\Tpl\a.xml give
				// $DalteRiaInstallDir$\Tpl\a.xml.
				strEncodedPath = "$DalteRiaInstallDir$" + strPath.Substring(strInstallDir.Length);
			}
			return strEncodedPath;
		}

		/// <summary>
		/// Replaces every token with the install directory of the current machine, the reverse of
		/// EncodeDalteRiaInstallDirInPath.
		/// </summary>
		internal static string DecodeDalteRiaInstallDirInPath(string strPath)
		{
			return (strPath.Replace("$DalteRiaInstallDir$", DalteRia.Toolkit.Util.GetRepInstallDir()));
		}

	};

	/// <summary>
	/// Holds one shared writer; when it is null, LogMessage falls back to a message box, so logging
	/// works before CreateLogFile and after CloseLogFile.
	/// </summary>
	internal static class Logger
	{
		private static System.IO.StreamWriter m_streamWriterLog = null;
		/// <summary>
		/// Computed once when the type is first used: DalteRia.Wizard.log in the folder returned by
		/// HelperDTE.GetNetDir.
		/// </summary>
		internal static string FilePath = System.IO.Path.Combine(Wizard.Generator.Helper.HelperDTE.GetNetDir(), "DalteRia.Wizard.log");

		#region Log file
		/// <summary>
		/// Calling it again while a log is open does nothing. CreateText overwrites any earlier
		/// log. On failure the writer stays null and a message box explains that logging is off.
		/// </summary>
		internal static void CreateLogFile()
		{
			if (m_streamWriterLog == null)
			{
				try
				{
					// Création du fichier de log
					m_streamWriterLog = System.IO.File.CreateText(FilePath);
					m_streamWriterLog.WriteLine("Wizards Tester run on " + System.DateTime.Now.ToString());
					m_streamWriterLog.WriteLine("------------------\r\n");
				}
				catch
				{
					m_streamWriterLog = null;
					System.Windows.Forms.MessageBox.Show("Unable to creates the DalteRia.Wizard.log file. Execution will continue without log file.");
				}

			}
		}

		/// <summary>
		/// Setting the writer to null afterwards makes later messages go to message boxes and lets
		/// CreateLogFile open a new file.
		/// </summary>
		internal static void CloseLogFile()
		{
			if (m_streamWriterLog != null)
			{
				m_streamWriterLog.Close();
				m_streamWriterLog = null;
			}
		}

		/// <summary>
		/// Each message is timestamped and flushed at once, so it reaches the file even if the
		/// writer is never closed.
		/// </summary>
		internal static void LogMessage(string strMessage)
		{
			if (m_streamWriterLog == null)
			{
				System.Windows.Forms.MessageBox.Show(strMessage, "Rep++ Wizard");
			}
			else
			{
				// Log
				m_streamWriterLog.WriteLine(System.DateTime.Now.ToString() + " - " + strMessage);
				m_streamWriterLog.Flush();
			}
		}

		#endregion Log file


	}
}
