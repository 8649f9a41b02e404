using System;
using System.Collections.Generic;

namespace DalteRia.Toolkit.Remoting {
    /// <summary>
    /// Shared part of the client and server SQL remoting helpers. A SQL command names its parameters
    /// as fields, ":Rowset.Field" (or ":Field" for a field of the command's own rowset); the fields
    /// after INTO, up to FROM, receive the columns of the result. The client sends the command with the
    /// values of its parameter fields; the server puts those values in rowsets of its own to run it.
    /// </summary>
    public class SQLRemotingHelper {
        /// <summary>
        /// The rowset that holds the values of the fields of one rowset definition while a command
        /// runs on the server.
        /// </summary>
        public class RowsetTuple {
            public Rowset m_rs;
            public RowsetBulkCopy m_bulkCopy;

            public RowsetTuple(RowsetDef rsDef) {
                m_rs = new Rowset(rsDef);
                m_bulkCopy = new RowsetBulkCopy(rsDef);
            }
        }

        public SQLRemotingHelper() {
        }

        /// <summary>
        /// Extracts the parameters of a SQL command and evaluates the values of their fields, as the
        /// active rowsets hold them. Returns false when a parameter names no field, or a field with
        /// no active line.
        /// </summary>
        public bool ExtractParams(Application app, RowsetTreeDefNode rsTreeDefNode, RowsetDef rsDef, ref string strSqlCmd,
                out string[] arrValues, out List<FieldDef> listFieldInto) {
            List<FieldDef> listParamField;
            bool bRes = ExtractFieldParams(app, rsTreeDefNode, rsDef, ref strSqlCmd, out listParamField, out listFieldInto);

            arrValues = new string[listParamField.Count];
            for (int i = 0; i < arrValues.Length; i++) {
                Rowset rs = listParamField[i].RowsetDef.ActiveRowset;
                if (rs == null || rs.CurrentLine == -1) {
                    bRes = false;
                }
                else {
                    arrValues[i] = listParamField[i].Value;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Finds the field parameters of a SQL command, in their order, apart from the fields of its
        /// INTO list (null when it has none). Each parameter is rewritten ":Rowset!Field". Returns
        /// false when a parameter names no field.
        /// </summary>
        protected bool ExtractFieldParams(Application app, RowsetTreeDefNode rsTreeDefNode, RowsetDef rsDef, ref string strSqlCmd,
                out List<FieldDef> listParamField, out List<FieldDef> listFieldInto) {
            const StringUtility.SearchTypeE eKeyword = StringUtility.SearchTypeE.SK_IGNORE_CASE | StringUtility.SearchTypeE.SK_NOT_IN_SIMPLE_QUOTE |
                StringUtility.SearchTypeE.SK_NOT_IN_PARENTHESES | StringUtility.SearchTypeE.SK_NON_ALNUM_BEFORE | StringUtility.SearchTypeE.SK_NON_ALNUM_AFTER;
            bool bRes = true;
            int iPosInto, iPosFrom, iLen;

            if (rsDef == null && rsTreeDefNode != null) {
                rsDef = rsTreeDefNode.RowsetDef;
            }
            listParamField = new List<FieldDef>();
            listFieldInto = null;
            StringUtility.StrFindKeyword(strSqlCmd, 0, out iPosInto, "INTO", eKeyword);
            if (iPosInto != -1) {
                listFieldInto = new List<FieldDef>();
                StringUtility.StrFindKeyword(strSqlCmd, iPosInto, out iPosFrom, "FROM", eKeyword);
            }
            else {
                iPosFrom = -1;
            }

            int iPos = 0;
            while ((iPos = StringUtility.StrFindKeyword(strSqlCmd, iPos, out iLen, ":", StringUtility.SearchTypeE.SK_NOT_IN_SIMPLE_QUOTE)) != -1) {
                string strParam = Util.ExtractParamName(strSqlCmd, iPos);
                if (strParam.Length == 0) {
                    continue;
                }
                string[] arrNames = strParam.Split('.', '!');
                FieldDef fldDef = null;
                if (arrNames.Length == 2) {
                    fldDef = app.FieldDef(arrNames[0], arrNames[1]);
                }
                else if (arrNames.Length == 1 && rsDef != null) {
                    fldDef = rsDef.FieldDefs[strParam];
                }
                if (fldDef == null) {
                    bRes = false;
                    iPos += strParam.Length;
                    continue;
                }
                if (iPosInto != -1 && iPos > iPosInto && (iPosFrom == -1 || iPos < iPosFrom)) {
                    listFieldInto.Add(fldDef);
                }
                else {
                    listParamField.Add(fldDef);
                }
                string strFullName = fldDef.RowsetDef.Name + "!" + fldDef.Name;
                strSqlCmd = strSqlCmd.Substring(0, iPos) + strFullName + strSqlCmd.Substring(iPos + strParam.Length);
                if (iPosFrom != -1 && iPos < iPosFrom) {
                    iPosFrom += strFullName.Length - strParam.Length;
                }
                iPos += strFullName.Length;
            }
            return bRes;
        }

        /// <summary>
        /// Makes one rowset (with one line) per rowset definition of the fields, the active rowset of
        /// its definition, and writes the values into the fields (arrValues null: no value).
        /// </summary>
        protected void CreateRowsets(Application app, Dictionary<RowsetDef, RowsetTuple> dictRs, List<FieldDef> listFieldDef, string[] arrValues) {
            foreach (FieldDef fldDef in listFieldDef) {
                if (!dictRs.ContainsKey(fldDef.RowsetDef)) {
                    RowsetTuple rsTuple = new RowsetTuple(fldDef.RowsetDef);
                    rsTuple.m_bulkCopy.StartLoading(rsTuple.m_rs, false, false);
                    rsTuple.m_bulkCopy.AddLine(LineState.sdLineNew);
                    rsTuple.m_bulkCopy.EndLoading();
                    dictRs.Add(fldDef.RowsetDef, rsTuple);
                }
            }
            if (arrValues != null) {
                foreach (RowsetTuple rsTuple in dictRs.Values) {
                    rsTuple.m_bulkCopy.StartCopyToArray(rsTuple.m_rs, false);
                    rsTuple.m_bulkCopy.CopyLineToArray(0);
                    rsTuple.m_bulkCopy.EndCopyToArray();
                }
                for (int i = 0; i < listFieldDef.Count; i++) {
                    RowsetTuple rsTuple = dictRs[listFieldDef[i].RowsetDef];
                    rsTuple.m_bulkCopy.FieldValues[Array.IndexOf(rsTuple.m_bulkCopy.FieldDefs, listFieldDef[i])] = arrValues[i];
                }
                foreach (RowsetTuple rsTuple in dictRs.Values) {
                    rsTuple.m_bulkCopy.StartLoading(rsTuple.m_rs, false, false);
                    rsTuple.m_bulkCopy.SetLine(LineState.sdLineNew);
                    rsTuple.m_bulkCopy.EndLoading();
                }
            }
        }

        /// <summary>
        /// Drops the rowsets of CreateRowsets; their definitions get back their active rowsets.
        /// </summary>
        protected void DeleteRowsets(Dictionary<RowsetDef, RowsetTuple> dictRs) {
            foreach (RowsetTuple rsTuple in dictRs.Values) {
                rsTuple.m_rs.Dispose();
            }
            dictRs.Clear();
        }

        /// <summary>
        /// The fields of the rowset definition that the cursor's columns are, by column name.
        /// </summary>
        protected List<FieldDef> CreateDestFieldFromDesc(SqlCursor sqlCursor, RowsetDef rsDef) {
            List<FieldDef> listFieldDef = new List<FieldDef>(sqlCursor.ColumnCount);
            for (int i = 0; i < sqlCursor.ColumnCount; i++) {
                string strColName = sqlCursor.GetColumnName(i);
                FieldDef fldDefFound = null;
                foreach (FieldDef fldDef in rsDef.FieldDefs) {
                    if (string.Compare(fldDef.ColPhysName, strColName, true) == 0 || string.Compare(fldDef.Name, strColName, true) == 0) {
                        fldDefFound = fldDef;
                        break;
                    }
                }
                if (fldDefFound == null) {
                    throw new OtherErrException("No field of " + rsDef.Name + " for the column " + strColName, (int)ErrorCode.InvalidTargetFields, 0);
                }
                listFieldDef.Add(fldDefFound);
            }
            return listFieldDef;
        }
    }
}
