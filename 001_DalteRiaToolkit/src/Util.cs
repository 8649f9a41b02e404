using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.IO;

namespace DalteRia.Toolkit
{
    public class Util
    {
        /// <summary>
        /// Get the child rowset def hierachy list from the specified node in the rowsettreedef
        /// </summary>
        /// <param name="node">the node of the rowsettreedef</param>
        /// <returns>the child rowset def</returns>
        public static RowsetTreeDefNode[] GetChildRowsetDefHierarchy(RowsetTreeDefNode node)
        {
            RowsetTreeDefNode[] lstRet;
            // The hierarchy string is split on commas, and each name is looked up in the tree
            // definition in that order.
            string[] arrStrHier = node.GetHierarchy().Split(',');

            // Names not found in the tree give whatever FindNode returns for them in the array.
            int iCount = arrStrHier.Length;
            lstRet = new RowsetTreeDefNode[iCount];

            for (int i = 0; i < iCount; i++)
                lstRet[i] = node.RowsetTreeDef.FindNode(arrStrHier[i]);
            return lstRet;
        }

        /// <summary>
        /// Build the primary key array of a rowset def
        /// </summary>
        /// <param name="rowsetDef">the rowset def</param>
        /// <param name="bExtValue">use extvalue or internal value</param>
        /// <returns>primary key array</returns>
        public static string[] BuildPrimaryKey(RowsetDef rowsetDef, bool bExtValue)
        {
            string[] arrRet;

            ArrayList arrList = new ArrayList();
            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
                if (fldDef.IsPrimaryKey)
                    arrList.Add(bExtValue ? fldDef.ExtValue : fldDef.Value);

            arrRet = new string[arrList.Count];
            arrList.CopyTo(arrRet);

            return arrRet;
        }

        /// <summary>
        /// Build flat hierarchy primary key of a rowset tree definition
        /// </summary>
        /// <param name="node">the rowset def tree node</param>
        /// <param name="bIncludeSelf">include self or not</param>
        /// <param name="bExtValue">use extvalue or internal value</param>
        /// <returns>the flat hierachy primary key</returns>
        public static string[] BuildFlatHierarchyPrimaryKey(RowsetTreeDefNode node, bool bIncludeSelf, bool bExtValue)
        {
            // With bIncludeSelf false the walk starts at the parent; a root node has no parent, so
            // node becomes null here.
            if (!bIncludeSelf)
                node = node.Parent as RowsetTreeDefNode;

            string[] arrRet;
            RowsetTreeDefNode[] arrNodes = GetChildRowsetDefHierarchy(node);
            ArrayList arrList = new ArrayList();

            foreach (RowsetTreeDefNode nodeCur in arrNodes)
                arrList.AddRange(BuildPrimaryKey(nodeCur.RowsetDef, bExtValue));

            arrRet = new string[arrList.Count];
            arrList.CopyTo(arrRet);

            return arrRet;
        }

        /// <summary>
        /// Ancestors are visited first, so the returned key lists the outermost parent's primary
        /// key values before its children's, ending with this rowset when bIncludeSelf is true.
        /// </summary>
        private static void BuildFlatHierarchyPrimaryKey(List<string> listPK, Rowset rowset, int iRowsetLine, bool bIncludeSelf, bool bExtValue)
        {
            Rowset parentRowset = rowset.FatherRowset;
            if (parentRowset != null)
            {
                int iParentLine = rowset.FatherLine;

                // Parents are always included, whatever bIncludeSelf says, because each child line
                // is identified through its father line.
                BuildFlatHierarchyPrimaryKey(listPK, parentRowset, iParentLine, true, bExtValue);
            }

            if (bIncludeSelf)
            {
                foreach (Field fld in rowset.Fields)
                {
                    if (fld.FieldDef.IsPrimaryKey)
                    {
                        listPK.Add(fld.GetValue(iRowsetLine, bExtValue));
                    }
                }
            }
        }

        /// <summary>
        /// Build flat hierarchy primary key of a rowset tree definition
        /// </summary>
        /// <param name="rowset">the rowset</param>
        /// <param name="bIncludeSelf">include self or not</param>
        /// <param name="bExtValue">use extvalue or internal value</param>
        /// <returns>the flat hierachy primary key</returns>
        public static string[] BuildFlatHierarchyPrimaryKey(Rowset rowset, bool bIncludeSelf, bool bExtValue)
        {
            List<string> listPK = new List<string>();
            // A basic rowset has no line to select, so -1 is passed; other rowsets contribute the
            // key values of their current line.
            int nCurrentLine = ((rowset.Type == RowsetType.RT_BASIC) ? -1 : rowset.CurrentLine);

            BuildFlatHierarchyPrimaryKey(listPK, rowset, nCurrentLine, bIncludeSelf, bExtValue);

            return listPK.ToArray();
        }

        /// <summary>
        /// Build hierarchy primary key of a rowset tree definition
        /// </summary>
        /// <param name="node">the rowset def tree node</param>
        /// <param name="bIncludeSelf">include self or not</param>
        /// <param name="bExtValue">use extvalue or internal value</param>
        /// <returns>the hierachy primary key</returns>
        public static string[][] BuildHierarchyPrimaryKey(RowsetTreeDefNode node, bool bIncludeSelf, bool bExtValue)
        {
            if (!bIncludeSelf)
                node = node.Parent as RowsetTreeDefNode;

            string[][] arrRet;
            RowsetTreeDefNode[] arrNodes = GetChildRowsetDefHierarchy(node);
            ArrayList arrList = new ArrayList();
            arrRet = new string[arrNodes.Length][];

            int iCount = 0;
            foreach (RowsetTreeDefNode nodeCur in arrNodes)
            {
                arrList.AddRange(BuildPrimaryKey(nodeCur.RowsetDef, bExtValue));
                // Each level gets its own array, so arrRet[i] holds only the key values of
                // hierarchy level i, in the same order as GetChildRowsetDefHierarchy.
                arrRet[iCount] = new string[arrList.Count];
                arrList.CopyTo(arrRet[iCount]);
                arrList.Clear();

                ++iCount;
            }

            return arrRet;
        }

        /// <summary>
        /// Build the where clause with primary key of the given rowset def
        /// </summary>
        /// <param name="node">the rowsetdef</param>
        /// <param name="bBuildAncestralKey">build any ancestral key</param>
        /// <returns>the where clause containing the primary key of the rowset def</returns>
        public static string BuildPKWhereClause(RowsetTreeDefNode node, bool bBuildAncestralKey)
        {
            // The ancestor clause is built first, so parent keys come before this rowset's keys,
            // e.g. "WHERE ID=:Order.ID AND LINE=:Line.LINE".
            string strRet = (bBuildAncestralKey && node.Parent != null) ? BuildPKWhereClause(node.Parent as RowsetTreeDefNode, true) : string.Empty;

            foreach (FieldDef fldDef in node.RowsetDef.FieldDefs)
                if (fldDef.IsPrimaryKey)
                {
                    // The first key field starts the clause with WHERE; a rowset with no key
                    // fields and no ancestors yields an empty string.
                    if (strRet.Length == 0)
                        strRet = "WHERE ";
                    else
                        strRet += " AND ";
                    
                    strRet += fldDef.ColName + "=:" + fldDef.RowsetDef.Name + "." + fldDef.Name;
                }

            return strRet;
        }

        /// <summary>
        /// Build the where clause with primary key of the given rowset
        /// </summary>
        /// <param name="rowset">the rowset</param>
        /// <param name="bBuildAncestralKey">build any ancestral key</param>
        /// <returns>the where clause containing the primary key of the rowset def</returns>
        public static string BuildPKWhereClause(Rowset rowset, bool bBuildAncestralKey)
        {
            // Same ordering as the definition overload, but the ancestry follows the live
            // FatherRowset links.
            string strRet = (bBuildAncestralKey && rowset.FatherRowset != null) ? BuildPKWhereClause(rowset.FatherRowset, true) : string.Empty;

            foreach (FieldDef fldDef in rowset.RowsetDef.FieldDefs)
                if (fldDef.IsPrimaryKey)
                {
                    if (strRet.Length == 0)
                        strRet = "WHERE ";
                    else
                        strRet += " AND ";

                    strRet += fldDef.ColName + "=:" + fldDef.RowsetDef.Name + "." + fldDef.Name;
                }

            return strRet;

        }

        /// <summary>
        /// Build the array of field values (internal values)
        /// </summary>
        /// <param name="rowsetDef">the rowset def</param>
        /// <param name="bExtValue">use extvalue or internal value</param>
        /// <returns>string array of values</returns>
        public static string[] BuildArrayOfValues(RowsetDef rowsetDef, bool bExtValue)
        {
            ArrayList arrList = new ArrayList(rowsetDef.FieldDefs.Count);
            string[] arrRet;

            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
            {
                if (fldDef.IsVisible)
                    arrList.Add(bExtValue ? fldDef.ExtValue : fldDef.Value);
            }

            arrRet = (string[])arrList.ToArray(typeof(string));

            return arrRet;
        }

        /// <summary>
        /// Read the specified item using the primary key
        /// </summary>
        /// <param name="rowsetTree">the rowset tree</param>
        /// <param name="arrKeys">the primary key</param>
        /// <param name="bAppend">if to append the rowsets</param>
        /// <returns></returns>
        public static int ReadItemUsingPK(RowsetTree rowsetTree, string[] arrKeys, bool bAppend)
        {
            int ret;
            string strOldWhere;

            RowsetTreeDefNode node = rowsetTree.RowsetTreeDef.Nodes[0];
            Rowset rowset = rowsetTree.RootRowset;
            strOldWhere = node.GetSelectSqlWhere();

            // The root select is temporarily narrowed to the primary key of the root rowset; the
            // previous where clause is put back after the read.
            node.SetSelectSqlWhere(BuildPKWhereClause(rowset, false));

            rowset.Empty();
            //Begin the "Enter" block.
            rowset.AddBlankLine();

            int iCount = 0;
            foreach (FieldDef fldDef in rowset.RowsetDef.FieldDefs)
                if (fldDef.IsPrimaryKey)
                    fldDef.ExtValue = arrKeys[iCount++];

            ret = rowsetTree.ReadFromDb(bAppend);

            // An exception from ReadFromDb skips this line, leaving the primary key where clause
            // on the node.
            node.SetSelectSqlWhere(strOldWhere);

            return ret;

        }

        /// <summary>
        /// Format string list into a comma seperated string with prefix and suffix
        /// </summary>
        /// <param name="arrStr">string list</param>
        /// <param name="strPrefix">prefix</param>
        /// <param name="strSuffix">suffix</param>
        /// <returns></returns>
        public static string FormatStringList(ArrayList arrStr, string strPrefix, string strSuffix)
        {
            string strRet = string.Empty;
            foreach (string str in arrStr)
            {
                // The separator check relies on strRet being non-empty, so a first element with
                // empty prefix, value and suffix makes no comma appear before the next element.
                if (strRet != string.Empty)
                    strRet += ",";

                strRet += strPrefix + str + strSuffix;
            }

            return strRet;
        }

        /// <summary>
        /// Test input to see if it is numeric
        /// </summary>
        /// <param name="num">the input</param>
        /// <returns>true if it is numeric</returns>
        public static bool IsNumeric(object num)
        {
            double ret = 0;
            // NumberStyles.Any with invariant culture accepts signs, thousands separators,
            // currency symbols and exponents, so "1,000" and "1e3" both count as numeric.
            return double.TryParse(num.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out ret);
        }

        /// <summary>
        /// This method returns the VB.NET-style declaration of the given System.Type.
        /// This method accounts for generic data types.
        /// </summary>
        public static string GetVBTypeNameFromType(Type type)
        {
            string ret;

            if (type.IsGenericType == true)
            {
                // If this is a generic type, get its unbound generic name first.
                ret = type.GetGenericTypeDefinition().FullName;
                // Generic definitions carry an arity suffix such as "`2" in their full name; it is
                // cut off before the argument list is appended.
                int pos = ret.IndexOf('`');
                if (-1 != pos)
                    ret = ret.Substring(0, pos);


                Type[] argTypes = type.GetGenericArguments();
                string[] args = new string[argTypes.Length];

                for (pos = 0; pos < args.Length; pos++)
                    args[pos] = GetVBTypeNameFromType(argTypes[pos]);

                ret += "(Of " + String.Join(",", args) + ")";
            }
            else
                ret = type.FullName;

            return ret;
        }
    
        /// <summary>
        /// This method returns the C# style declaration of the given System.Type.
        /// This method accounts for generic data types.
        /// </summary>
        public static string GetCSharpTypeNameFromType(Type type)
        {
            string ret;

            if (type.IsGenericType == true)
            {
                // If this is a generic type, get its unbound generic name first.
                ret = type.GetGenericTypeDefinition().FullName;
                    int pos = ret.IndexOf('`');
                    if (-1 != pos)
                        ret = ret.Substring(0, pos);
    
    
                    Type[] argTypes = type.GetGenericArguments();
                    string[] args = new string[argTypes.Length];

                    for (pos = 0; pos < args.Length; pos++)
                        args[pos] = GetCSharpTypeNameFromType(argTypes[pos]);

                    ret += "<" + String.Join(",", args) + ">";
            }
            else
                ret = type.FullName;

            return ret;
        }

        /// <summary>
        /// Build the array of primary field names
        /// </summary>
        /// <param name="rowsetDef">the rowset def</param>
        /// <returns>string array of primary filed names</returns>
        public static string[] BuildPrimaryKeyFieldNames(RowsetDef rowsetDef)
        {
            string[] arrRet;

            ArrayList arrList = new ArrayList();
            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
                if (fldDef.IsPrimaryKey)
                    arrList.Add(fldDef.Name);

            arrRet = new string[arrList.Count];
            arrList.CopyTo(arrRet);

            return arrRet;
        }

        /// <summary>
        /// Copy field values, matching by name
        /// </summary>
        public static void CopyFieldValues(FieldDefs fldDefsSrc, FieldDefs fldDefsDest)
        {
            foreach (FieldDef fldDef in fldDefsSrc)
            {
                if (fldDefsDest[fldDef.Name] != null)
                    fldDefsDest[fldDef.Name].Value = fldDef.Value;
            }
        }

        /// <summary>
        /// Convert string to datetime data type
        /// </summary>
        /// <param name="strVal">the string value</param>
        /// <returns>DateTime instance</returns>
        public static DateTime ConvertStringToDateTime(string strVal)
        {
            DateTime dtVal = DateTime.MinValue;
            // Strings of nine characters or fewer, and strings whose date part is not exactly ten
            // characters, return DateTime.MinValue rather than throwing.
            if (strVal.Length > 9)
            {
                string[] arrDateTimeSplit = strVal.Split(' ');
                if (arrDateTimeSplit[0].Length == 10)
                {
                    // The date separator is taken from the fifth character, so "2024-03-15" and
                    // "2024/03/15" both split into year, month and day; any other yyyy?mm?dd
                    // layout with a non-digit there works too.
                    string[] arrDateSplit = arrDateTimeSplit[0].Split(arrDateTimeSplit[0][4]);
                    if (arrDateSplit.Length == 3)
                    {
                        int iYear = int.Parse(arrDateSplit[0]);
                        int iMonth = int.Parse(arrDateSplit[1]);
                        int iDay = int.Parse(arrDateSplit[2]);

                        int iHour = 0, iMinute = 0, iSecond = 0;
                        if (arrDateTimeSplit.Length > 1)
                        {
                            // The time separator is taken from the third character, so "14:05:09"
                            // splits into hour 14, minute 5, second 9; a time part with other than
                            // three pieces leaves the time at midnight.
                            string[] arrTimeSplit = arrDateTimeSplit[1].Split(arrDateTimeSplit[1][2]);
                            if (arrTimeSplit.Length == 3)
                            {
                                iHour = int.Parse(arrTimeSplit[0]);
                                iMinute = int.Parse(arrTimeSplit[1]);
                                iSecond = int.Parse(arrTimeSplit[2]);
                            }

                        }

                        // int.Parse and the DateTime constructor throw on non-numeric parts or
                        // out-of-range values such as month 13, so only the length checks above
                        // fall back to MinValue.
                        dtVal = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
                    }
                }
            }

            return dtVal;
        }

        /// <summary>
        /// Test whether the field can be used for searching
        /// </summary>
        /// <param name="fldDef">the field</param>
        /// <returns>true if it is a search field</returns>
        public static bool IsSearchField(FieldDef fldDef)
        {
            bool bRet = fldDef != null && fldDef.IsVisible && fldDef.IsDatabaseLinked && fldDef.Type != FieldType.BLOB;
            return bRet;
        }

        /// <summary>
        /// Get the alternate filter field named in the ALT_SEARCH_FLD attribute
        /// </summary>
        /// <param name="fldDef">the field</param>
        /// <returns>the alternate field, or null</returns>
        public static FieldDef GetAlternateFilterField(FieldDef fldDef)
        {
            FieldDef fldRet = null;
            Attribute attr = fldDef.Attributes["ALT_SEARCH_FLD"];
            if (attr != null)
            {
                string strAltName = attr.Value;
                if (!string.IsNullOrEmpty(strAltName))
                {
                    if (strAltName.Contains("."))
                    {
                        // A dotted name must have exactly two parts, rowset and field; any other
                        // count gives null.
                        string[] arrSplit = strAltName.Split('.');
                        if (arrSplit.Length == 2)
                            fldRet = fldDef.Application.FieldDef(arrSplit[0], arrSplit[1]);
                    }
                    else if (fldDef.RowsetDef.FieldDefs[strAltName] != null)
                        fldRet = fldDef.RowsetDef.FieldDefs[strAltName];
                }
            }

            return fldRet;
        }

        /// <summary>
        /// Test whether the field (or its alternate filter field) is a direct search field
        /// </summary>
        /// <param name="fldDef">the field</param>
        /// <returns>true if it is a direct search field</returns>
        public static bool IsDirectSearchField(FieldDef fldDef)
        {
            // A field is a direct search field unless ISNOTDIRSRCHFLD is present with the value
            // "1".
            bool bRet = IsSearchField(fldDef) && (fldDef.Attributes["ISNOTDIRSRCHFLD"] == null || fldDef.Attributes["ISNOTDIRSRCHFLD"].Value != "1");

            if (!bRet && fldDef != null)
            {
                FieldDef fldAlt = GetAlternateFilterField(fldDef);
                // If this field does not qualify, its alternate field is tested in turn, so
                // alternates can chain.
                if (fldAlt != null)
                    bRet = IsDirectSearchField(fldAlt);
            }

            return bRet;
        }

        /// <summary>
        /// Get the prompt of a direct search field in the current language
        /// </summary>
        /// <param name="fldDef">the field</param>
        /// <returns>the prompt</returns>
        public static string GetDirectSearchFieldPrompt(FieldDef fldDef)
        {
            string strRet = null;
            // The prompt is looked up in an attribute named by the numeric language code, falling
            // back to the field's own prompt when that attribute is missing or empty.
            Attribute attr = fldDef.Attributes[((int)fldDef.Application.LanguageCode).ToString()];

            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                strRet = attr.Value;
            else
                strRet = fldDef.Prompt;

            return strRet;
        }

        /// <summary>
        /// Decorate the word if it is a reserved keyword of the connection
        /// </summary>
        /// <param name="conn">the connection</param>
        /// <param name="strWord">the word</param>
        /// <returns>the decorated word</returns>
        public static string DecorateWord(Connection conn, string strWord)
        {
            if (conn.IsReservedKeyword(strWord))
                strWord = conn.DecorateReservedKeyword(strWord);

            return strWord;
        }

        /// <summary>
        /// Set the line state of every line of all child rowsets, recursively
        /// </summary>
        /// <param name="rowsetRoot">the root rowset</param>
        /// <param name="eLineState">the line state to set</param>
        public static void SetRowsetChildrenState(Rowset rowsetRoot, LineState eLineState)
        {
            foreach (Rowset rowsetChild in rowsetRoot.ChildRowsets)
            {
                // Children deeper in the tree are set before this child's own lines.
                SetRowsetChildrenState(rowsetChild, eLineState);

                try
                {
                    // The line position is saved before lines are selected one by one and restored
                    // in finally, so the caller's current line survives an exception.
                    rowsetChild.SaveLinePos();
                    int iCount = rowsetChild.LineCount;
                    for (int i = 0; i < iCount; i++)
                    {
                        rowsetChild.SelectLine(i, false, false);
                        rowsetChild.LineState = eLineState;
                    }
                }
                finally
                {
                    rowsetChild.RestoreLinePos(false);
                }
            }
        }

        private static bool ValidateRowset(Rowset rs, IRowsetCustomCode ccRowset, bool bStopOnErr)
        {
            bool bRet = true;

            // The custom validation runs once per rowset with its current line, not once per line.
            RowsetEventArgs args = new RowsetEventArgs(rs, rs.CurrentLine, EventState.CONTINUE);
            ccRowset.CCRowsetValidate(args);
            if (args.EventState != EventState.CONTINUE)
                bRet = false;

            int iLineCount = rs.LineCount;
            int iChildCount = rs.ChildRowsets.Count;

            // With bStopOnErr false every line and child is still visited after a failure, and the
            // result stays false.
            for (int iLine = 0; iLine < iLineCount && (bRet || !bStopOnErr); iLine++)
            {
                // Children of deleted lines are not validated.
                if (rs.ThisLineState(iLine) != LineState.DELETED)
                {
                    for (int iChild = 0; iChild < iChildCount && (bRet || !bStopOnErr); iChild++)
                    {
                        Rowset rsChild = rs.GetChild(iChild, iLine, false, false);
                        if (rsChild != null)
                        {
                            if (!ValidateRowset(rsChild, ccRowset, bStopOnErr))
                                bRet = false;
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Validate the rowset tree by its custom code
        /// </summary>
        /// <param name="rsTree">the rowset tree</param>
        /// <param name="ccRowsetTree">rowset tree custom code</param>
        /// <param name="ccRowset">rowset custom code</param>
        /// <param name="bStopOnErr">stop at first error</param>
        /// <returns>true if valid</returns>
        public static bool ValidateRowsetTree(RowsetTree rsTree, IRowsetTreeCustomCode ccRowsetTree, IRowsetCustomCode ccRowset, bool bStopOnErr)
        {
            bool bRet = ValidateRowset(rsTree.RootRowset, ccRowset, bStopOnErr);

            // Tree-level validation is skipped only when stopping on error and the rowsets already
            // failed; when it runs, a failure from either check makes the result false.
            if (bRet || !bStopOnErr)
            {
                RowsetTreeEventArgs args = new RowsetTreeEventArgs(rsTree, EventState.CONTINUE, -1);
                ccRowsetTree.CCRowsetTreeValidate(args);
                bRet = bRet && args.EventState == EventState.CONTINUE;
            }

            return bRet;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern Int32 RegOpenKeyExW(UIntPtr hKey, string subKey, UInt32 options, int sam, out UIntPtr phkResult);

        [DllImport("advapi32.dll")]
        static extern Int32 RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved,
            ref uint lpType, System.Text.StringBuilder lpData, ref int lpcbData);

        [DllImport("advapi32.dll")]
        static extern Int32 RegCloseKey(UIntPtr hKey);

        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private static int KEY_READ = 0x20019;
        private static int KEY_WOW64_64KEY = 0x100;
        private static int MAX_PATH = 260;

        // Rep++ regkey - for 3rdpartydevtool
        private const string REGKEY_INSTALLDIR = @"SOFTWARE\Elvirio SQL\Rep++studio\08.00.000\InstallDir";

        /// <summary>
        /// Read entry in registry
        /// </summary>
        /// <param name="strRegKeyName">RegistKeyName</param>
        /// <param name="strValueName">Value name</param>
        /// <param name="iSize">size of the buffer</param>
        /// <param name="iOptions">Option</param>
        /// <param name="strValue">OUTPUT</param>
        /// <returns>0 if successful</returns>
        public static int ReadRegKey(string strRegKeyName, string strValueName, int iSize, int iOptions, out string strValue)
        {
            UIntPtr key;
            StringBuilder sb;
            uint type = 1;
            int ret = -1; // Default Error - could not read reg key

            strValue = string.Empty;

            // Keys are always opened under HKEY_LOCAL_MACHINE; iOptions is ORed into the access
            // mask, e.g. KEY_WOW64_64KEY to read the 64-bit view from a 32-bit process.
            if (RegOpenKeyExW(HKEY_LOCAL_MACHINE, strRegKeyName, 0, KEY_READ | iOptions, out key) == 0)
            {
                sb = new StringBuilder(iSize);

                // iSize goes in as the buffer size and comes back as the byte count written; it is
                // passed by value to this method, so the caller never sees that update.
                if (RegQueryValueEx(key, strValueName, 0, ref type, sb, ref iSize) == 0)
                {
                    strValue = sb.ToString();
                    ret = 0;
                }

                // The key is closed whether or not the value query succeeded.
                RegCloseKey(key);
            }
            
            return ret;
        }

        /// <summary>
        /// Get installation directory for Rep++ Studio
        /// </summary>
        /// <returns></returns>
        public static string GetRepInstallDir()
        {
            string strRepInstallDir = string.Empty;

            // An empty value name reads the key's default value; any failure yields an empty
            // string.
            if (ReadRegKey(REGKEY_INSTALLDIR, string.Empty, MAX_PATH, KEY_WOW64_64KEY /*extra option for for 64-bit*/, out strRepInstallDir) != 0)
                strRepInstallDir = string.Empty;

            return strRepInstallDir;
        }

        /// <summary>
        /// Generic function to extract parameter from a standard sql string, starting from iStartPos
        /// Keep extracting characters until special characters that are not allowed are encountered.
        /// </summary>
        /// <param name="strSource">the source string</param>
        /// <param name="iStartPos">start position</param>
        /// <returns>field name</returns>
        public static string ExtractParamName(string strSource, int iStartPos)
        {
            string strRet;
            int iLen = strSource.Length;

            int iCurrentPos;
            // Letters, digits and the characters in this set are treated as part of a parameter
            // name, so the period of "Rowset.Field" stays inside the name.
            for (iCurrentPos = iStartPos; iCurrentPos < iLen
                && (char.IsLetterOrDigit(strSource[iCurrentPos]) || "!_@#$%^&*.".IndexOf(strSource[iCurrentPos]) != -1) ; iCurrentPos++)
                ;

            strRet = strSource.Substring(iStartPos, iCurrentPos - iStartPos);

            return strRet;
        }

        /// <summary>
        /// Parse field parameter and replaces the parameter by replacing '.' with '!'
        /// For e.g. ":Rowset.Field" becomes ":Rowset!Field"
        /// </summary>
        /// <param name="app">current application</param>
        /// <param name="strSQLClause">the original sql clause with '.'</param>
        /// <param name="listFieldDef">list of FieldDef</param>
        /// <param name="listParamName">list of param name associative with FieldDef</param>
        /// <returns></returns>
        public static string ReplaceFieldParam(Application app, string strSQLClause, List<FieldDef> listFieldDef, List<string> listParamName)
        {
            StringBuilder sb = new StringBuilder(strSQLClause);
            string strParam;
            int iPos = 0;

            do
            {
                int iLen;
                iPos = StringUtility.StrFindKeyword(strSQLClause, iPos, out iLen, ":", StringUtility.SearchTypeE.SK_NONE);
                if (iPos == -1)
                    break;

                // The extracted name starts at the colon itself only if the colon is in the
                // allowed set; it is not, so this returns an empty string unless StrFindKeyword
                // reports the position after the colon.
                strParam = ExtractParamName(strSQLClause, iPos);
                int iIndexPeriod = strParam.IndexOf('.');
                if (iIndexPeriod != -1)
                {
                    string[] arrSplit = strParam.Split('.');
                    if (arrSplit.Length == 2)
                    {
                        // It is possibly a FieldParameter, e.g. :Rowset.Field
                        FieldDef fldDef = app.FieldDef(arrSplit[0], arrSplit[1]);

                        // It is a FieldParameter
                        if (fldDef != null)
                        {
                            strParam = strParam.Replace('.', '!');

                            // A parameter used several times in the clause is listed only once, so
                            // listFieldDef and listParamName stay parallel and free of duplicates.
                            if (!listParamName.Contains(strParam))
                            {
                                listFieldDef.Add(fldDef);
                                listParamName.Add(strParam);
                            }

                            // Only the period in the StringBuilder copy is changed, at the same
                            // offset as in the source, so positions in strSQLClause stay valid for
                            // the next search because the length never changes.
                            sb[iPos + iIndexPeriod] = '!';
                        }
                    }
                }

                // Advancing past the parameter keeps the search from finding the same colon again;
                // since the replacement keeps the length, the offset is correct for both strings.
                iPos += strParam.Length;

                // Till we reached end of sql string.
            } while (iPos != -1);

            return sb.ToString();
        }

        /// <summary>
        /// Escape xml element name is invalid
        /// </summary>
        /// <param name="strToEncode">the string to encode</param>
        /// <returns>the encoded xml name</returns>
        public static string XmlNameEncode(string strToEncode)
        {
            return System.Xml.XmlConvert.EncodeName(strToEncode);
        }

        /// <summary>
        /// Ensure rowset definition tree's sql commands are built.
        /// </summary>
        /// <param name="rsTreeDef">rowset definition tree</param>
        public static void EnsureSqlCommandsBuilt(RowsetTreeDef rsTreeDef)
        {
            if (rsTreeDef == null)
                throw new System.ArgumentNullException("rsTreeDef");

            if (!rsTreeDef.IsSqlCommandBuilt)
            {
                int iResult = rsTreeDef.BuildSqlCommand(true);
                if (iResult != (int)ErrorCode.RC_NO_ERROR)
                    throw new System.ArgumentException("rsTreeDef - Cannot build SQL commands for this RowsetTreeDef: " + iResult);
            }
        }

        /// <summary>
        /// Ensure rowset definition tree's sql commands are built.
        /// </summary>
        /// <param name="node">node of rowset definition tree</param>
        public static void EnsureSqlCommandsBuilt(RowsetTreeDefNode node)
        {
            if (node == null)
                throw new System.ArgumentNullException("node");

            EnsureSqlCommandsBuilt(node.RowsetTreeDef);
        }

        /// <summary>
        /// Ensure rowset tree's sql commands are built.
        /// </summary>
        /// <param name="rsTree">rowset tree</param>
        public static void EnsureSqlCommandsBuilt(RowsetTree rsTree)
        {
            if (rsTree == null)
                throw new System.ArgumentNullException("rsTree");

            EnsureSqlCommandsBuilt(rsTree.RowsetTreeDef);
        }

        /// <summary>
        /// Build parameter list for direct field
        /// </summary>
        /// <param name="app">the application instance</param>
        /// <param name="strWhereClause">where clause to be executed</param>
        /// <param name="arrParamName">OUTPUT: parameter name list</param>
        /// <param name="arrParamType">OUTPUT: parameter type list</param>
        /// <param name="arrParamValue">OUTPUT: parameter value list</param>
        public static void BuildParamListForDirectField(
            Application app,
            ref string strWhereClause,
            out string[] arrParamName, out FieldType[] arrParamType, out string[] arrParamValue)
        {
            List<FieldDef> listFieldDef = new List<FieldDef>();
            List<string> listParamName = new List<string>();

            List<FieldType> listFldType;
            List<string> listValue;

            listValue = new List<string>();
            listFldType = new List<FieldType>();

            // Parse the field parameter in sql (":Rowset.Field"), and replace all '.' with '!'.
            // Since Parameter name cannot contains '.'
            strWhereClause = ReplaceFieldParam(app, strWhereClause, listFieldDef, listParamName);

            foreach (FieldDef fldDef in listFieldDef)
            {
                // Values are read from the rowset currently active for each field definition, so
                // the result depends on which line that rowset has selected at call time.
                Rowset rowset = fldDef.RowsetDef.ActiveRowset;
                if (rowset == null)
                    throw new System.Exception("There are no field instance to execute the sql command!");

                listFldType.Add(fldDef.Type);
                // The three output arrays are index-aligned: name, type and value at position i
                // all describe the same field parameter.
                listValue.Add(rowset.Fields[fldDef.Name].Value);
            }

            arrParamName = listParamName.ToArray();
            arrParamType = listFldType.ToArray();
            arrParamValue = listValue.ToArray();
        }

        /// <summary>
        /// Build parameter list for direct field
        /// </summary>
        /// <param name="macro">the macro</param>
        /// <param name="listParamValue">OUTPUT: the parameter value list</param>
        public static void BuildParamListForDirectField(Macro macro, List<string> listParamValue)
        {
            string strSql = macro.SqlCommand;

            string[] arrParamName;
            FieldType[] arrParamType;
            string[] arrParamValue;

            BuildParamListForDirectField(
                macro.Application, 
                ref strSql,
                out arrParamName, out arrParamType, out arrParamValue);

            listParamValue.AddRange(arrParamValue);

            return;
        }


        /// <summary>
        /// Remove where word
        /// </summary>
        /// <param name="strWhere">where clause</param>
        /// <returns>where body</returns>
        private static string RemoveWhere(string strWhere)
        {
            string ret;

            if (strWhere == null)
                return string.Empty;

            string strTemp = strWhere.ToUpper();

            ret = strWhere;

            int iStart = 0;
            int iLen = strTemp.Length;

            // The upper-case copy has the same length and positions as the original, so indexes
            // found in it are used on strWhere.
            iStart = StringUtility.SkipBlank(strTemp, 0);
            if (iStart < iLen)
            {
                if (strTemp.Substring(iStart).StartsWith("WHERE"))
                {
                    iStart += 5;

                    // "WHERE" is removed only when followed by blank space, so a clause starting
                    // with "WHEREVER" is kept as is; a clause that is exactly "WHERE" is also
                    // kept.
                    if (iStart < iLen)
                    {  // 1 means we at last find some blank chars
                        if (StringUtility.IsBlank(strWhere[iStart]))
                        {
                            iStart = StringUtility.SkipBlank(strWhere, iStart);
                            ret = strWhere.Substring(iStart);
                        }
                    }
                }
            }
            else  // it's blank
                ret = "";

            return ret;
        }

        public enum WhereMergeTypeE
        {
            None,
            And,
            Or
        }

        /// <summary>
        /// Merge the where clause of two sections together
        /// There are several situations:
        /// 1. Both empty, return ""
        /// 2. One Null, AND - return which one has value with prefix WHERE
        /// 3. One Null, OR  - return which one has value with prefix WHERE
        /// 4. Both has value, AND - return "WHERE (strFirst) AND (strSecond)"
        /// 5. Both has value, OR  - return "WHERE (strFirst) OR (strSecond)"
        /// 6. Both has value, NONE - return "WHERE strFirst (strSecond)"
        /// </summary>
        /// <param name="strFirst">first where clause</param>
        /// <param name="strSecond">second where clause</param>
        /// <param name="eType">whether connect using NONE, AND or OR</param>
        /// <returns>merged where clause</returns>
        public static string MergeWhereClause(string strFirst, string strSecond, WhereMergeTypeE eType)
        {
            string strRet = "";

            // Remove the "WHERE" at the beginning
            strFirst = RemoveWhere(strFirst);
            strSecond = RemoveWhere(strSecond);

            if (string.IsNullOrEmpty(strFirst))
            {
                // Scneario 1
                if (string.IsNullOrEmpty(strSecond))
                    strRet = "";
                else
                    strRet = "WHERE " + strSecond;
            }
            else
            {
                if (string.IsNullOrEmpty(strSecond)) // scenario 2, 3: one must be null
                    strRet = "WHERE " + strFirst;
                else // scenario 4 - 6: the two sections not null
                {
                    switch (eType)
                    {
                        case WhereMergeTypeE.None:
                            // With None the second section is appended in parentheses directly
                            // after the first with no connecting word.
                            strRet = "WHERE " + strFirst + " (" + strSecond + ")";
                            break;
                        case WhereMergeTypeE.And:
                            strRet = "WHERE (" + strFirst + ") AND (" + strSecond + ")";
                            break;
                        case WhereMergeTypeE.Or:
                            strRet = "WHERE (" + strFirst + ") OR (" + strSecond + ")";
                            break;
                        default:
                            throw new System.ArgumentException("eType");
                    }
                }
            }

            return strRet;
        }

        public class FldSelectableState: IDisposable
        {
            // It Must public for XYToolkit API and FormBuilder
            public enum SelStateE
            {
                SS_None,
                SS_NoPK,
                SS_All
            };


            private static Dictionary<string, bool[]> m_dictOriginalStates;
            private bool[] m_arrPrevFieldStates;
            private bool[] m_arrOriginalFieldStates;
            private RowsetDef m_rowsetDef;
            private SelStateE m_eState;

            // It Must public for XYToolkit API and FormBuilder
            public bool m_bExcludeWorkField;

            static FldSelectableState()
            {
                m_dictOriginalStates = new Dictionary<string, bool[]>(32);
            }

            public FldSelectableState(RowsetDef rowsetDef) : this(rowsetDef, false) 
            { }

            public FldSelectableState(RowsetDef rowsetDef, bool bExcludeWorkField)
            {
                m_bExcludeWorkField = bExcludeWorkField;
                
                int iFldIdx;
                string rowsetName = rowsetDef.Name;

                // drop the stored states when the count of fields is different
                if (m_dictOriginalStates.ContainsKey(rowsetName) && m_dictOriginalStates[rowsetName].Length != rowsetDef.FieldDefs.Count)
                    m_dictOriginalStates.Remove(rowsetName);

                bool[] arrOriginalStates;

                // let's get it or create it
                if (!m_dictOriginalStates.ContainsKey(rowsetName))
                {
                    arrOriginalStates = new bool[rowsetDef.FieldDefs.Count];
                    iFldIdx = 0;
                    foreach (FieldDef field in rowsetDef.FieldDefs)
                        arrOriginalStates[iFldIdx++] = field.IsSelectable;
            
                    m_dictOriginalStates.Add(rowsetName, arrOriginalStates);
                }
                else
                    arrOriginalStates = m_dictOriginalStates[rowsetName];

                m_rowsetDef = rowsetDef;
                m_arrPrevFieldStates = new bool[rowsetDef.FieldDefs.Count];
                m_arrOriginalFieldStates = arrOriginalStates;

                // Store and apply original settings
                iFldIdx = 0;
                foreach (FieldDef field in m_rowsetDef.FieldDefs)
                {
                    // The flags present before construction are kept so Dispose can put them back.
                    m_arrPrevFieldStates[iFldIdx] = field.IsSelectable;

                    field.IsSelectable = arrOriginalStates[iFldIdx];
                    iFldIdx++;
                }

                // The state starts as SS_All because the originals have just been applied, so
                // setting SS_All right away changes nothing.
                m_eState = SelStateE.SS_All;
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Restore original settings
                int iFldIdx = 0;
                foreach (FieldDef field in m_rowsetDef.FieldDefs)
                    field.IsSelectable = m_arrPrevFieldStates[iFldIdx++];
                m_rowsetDef = null;
            }

            #endregion

            public bool ExcludeWorkField
            {
                get { return m_bExcludeWorkField; }
                set { m_bExcludeWorkField = value; }
            }

            public SelStateE State
            {
                get { return m_eState; }

                set 
                {
                    // set required states
                    if (m_eState != value)
                    {
                        //Save it
                        m_eState = value;

                        int iFldIdx = 0;
                        foreach (FieldDef field in m_rowsetDef.FieldDefs)
                        {
                            // When m_bExcludeWorkField is set, fields carrying the
                            // ExcludeWorkField option keep their flag whatever the state.
                            if (((int)field.Options & (int)FieldOptionsE.ExcludeWorkField) != (int)FieldOptionsE.ExcludeWorkField || !m_bExcludeWorkField)
                                switch (m_eState)
                                {
                                    case SelStateE.SS_All:
                                        // set to origianl state
                                        field.IsSelectable = m_arrOriginalFieldStates[iFldIdx];
                                        break;

                                    case SelStateE.SS_NoPK:
                                        // set to origianl state, except primary key fields
                                        field.IsSelectable = field.IsPrimaryKey ? false : m_arrOriginalFieldStates[iFldIdx];
                                        break;

                                    default:
                                        // turn off all
                                        field.IsSelectable = false;
                                        break;
                                }
                            iFldIdx++;
                        }
                    }
                }
            }

            /// <summary>
            /// Set the field to protected or unprotected based on the state
            /// </summary>
            /// <param name="fldDefToChange">the field to change</param>
            public void SetFieldProtection(FieldDef fldDefToChange)
            {
                int iFldIdx = 0;
                foreach (FieldDef field in m_rowsetDef.FieldDefs)
                {
                    // Unlike the State setter, this ignores the work-field exclusion and always
                    // applies the current state to the given field.
                    if (field == fldDefToChange)
                        switch (m_eState)
                        {
                            case SelStateE.SS_All:
                                // set to origianl state
                                field.IsSelectable = m_arrOriginalFieldStates[iFldIdx];
                                break;

                            case SelStateE.SS_NoPK:
                                // set to origianl state, except primary key fields
                                field.IsSelectable = field.IsPrimaryKey ? false : m_arrOriginalFieldStates[iFldIdx];
                                break;

                            default:
                                // turn off all
                                field.IsSelectable = false;
                                break;
                        }
                    iFldIdx++;
                }
                
            }

            public void UpdateOriginalSelectableState(params FieldDef[] fldDefs)
            {
                int iFldIdx = 0;

                foreach (FieldDef fieldDef in m_rowsetDef.FieldDefs)
                {
                    if (System.Array.IndexOf(fldDefs, fieldDef) != -1)
                    {
                        // Changes the shared original array, so later instances for the same
                        // rowset name see the updated flag too.
                        m_arrOriginalFieldStates[iFldIdx] = fieldDef.IsSelectable;
                    }
                    ++iFldIdx;
                }
            }

            public void SetOriginalFieldProtection(string strName)
            {
                FieldDefs flds = m_rowsetDef.FieldDefs;
                int iCount = flds.Count;

                for (int i = 0; i < iCount; i++)
                    if (flds[i].Name == strName)
                        m_arrOriginalFieldStates[i] = flds[i].IsSelectable;
            }
        }

        public static byte[] Serialize(Object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
           byte[] arrData;

            using (MemoryStream strm = new MemoryStream())
            {
                bf.Serialize(strm, obj);
                strm.Seek(0, SeekOrigin.Begin);
                arrData = strm.ToArray();
            }

            return arrData;
        }

        public static object DeSerialize(byte[] arrData)
        {
            BinaryFormatter bf = new BinaryFormatter();
            object ret;

            using (MemoryStream strm = new MemoryStream(arrData))
            {
                ret = bf.Deserialize(strm);
            }

            return ret;
        }

        /// <summary>
        /// General use class for FieldIsRO handler to calculate field read-only status
        /// Currently supports:
        /// - Breaks field read only binding
        /// - Rowset deleted or empty including GrandParent(s) check
        /// - Linestate dependent
        /// </summary>
        public enum ReadOnlyBindingMode
        {
            Off,
            ROOnDeleteOrEmpty,
            LineState
        }

        /// <summary>
        /// Calculate field read only status.
        /// </summary>
        /// <param name="eReadOnlyMode">read only mode</param>
        /// <param name="fldDef">bound field</param>
        /// <param name="rowset">bound rowset - certain modes (e.g. LineState) may be null</param>
        /// <param name="bDeletedOrEmptyMode">true: ROMode=ROOnDeleteOrEmpty</param>
        /// <param name="eEffectiveLineState">Used during roll forward (line will be set to
        /// FIELD_RO and redirected to RowsetDef eg if it contains primary key fields,
        /// this LineState argument overrides the rowset LineState property.
        /// </param>
        /// <returns>true if field is RO. null if field bound to FieldIsRO not required</returns>
        public static bool? IsFieldRO(ReadOnlyBindingMode eReadOnlyMode, FieldDef fldDef, Rowset rowset, bool bDeletedOrEmptyMode, LineState? eEffectiveLineState)
        {
            // No RO-Mode is applied?
            if (eReadOnlyMode == ReadOnlyBindingMode.Off)
                return null; // default + Off actions define no RO status

            bool bEmptyOrDeleted;
            // A missing or detached rowset is treated as empty or deleted, so the field is
            // read-only in both active modes.
            if (rowset == null || ((DalteRiaObject)rowset).IsDetached)
                bEmptyOrDeleted = true;
            else
            {
                // rowsetdef does not have DELETED and EMPTY states, only basic/detail/master
                if (rowset.Type == RowsetType.RT_BASIC)
                    bEmptyOrDeleted = false;
                else
                {
                    if (bDeletedOrEmptyMode)
                        bEmptyOrDeleted = (rowset.UndelLineCount == 0 || (rowset.LineState == LineState.DELETED));
                    else
                        bEmptyOrDeleted = false;
                }
            }

            // default: RO status follows the field's selectable flag
            bool? retRO = new bool?(!fldDef.IsSelectable);

            switch (eReadOnlyMode)
            {
                case ReadOnlyBindingMode.ROOnDeleteOrEmpty:
                    if (bEmptyOrDeleted)
                        retRO = new bool?(true);
                    break;

                case ReadOnlyBindingMode.LineState:
                    if (bEmptyOrDeleted)
                        retRO = true;
                    else
                    {
                        // Primary Key fields are always prot for modified lines
                        // except if FIELD_RO state is forced (bRoll) or active line has FIELD_RO state
                        LineState eCurrentLineState = eEffectiveLineState.HasValue ? eEffectiveLineState.Value : rowset.LineState;
                        // In LineState mode primary key fields are read-only unless the line state
                        // is FIELD_RO; other fields follow their selectable flag.
                        if (fldDef.IsPrimaryKey && eCurrentLineState != LineState.FIELD_RO)
                        {
                            retRO = true;
                        }
                    }
                    break;
            }

            return retRO;
        }

        public static bool? IsFieldRO(ReadOnlyBindingMode eReadOnlyMode, FieldDef fldDef, Rowset rowset)
        {
            // Always checks deleted or empty rowsets and uses the rowset's own line state.
            return IsFieldRO(eReadOnlyMode, fldDef, rowset, true, null); // LineState calculation depends on rowset.LineState property
        }

    }

}
