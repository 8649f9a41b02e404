using System;
using System.Collections.Generic;

using DalteRia.Foundation.V8Metadata;
using DalteRia.Foundation.V8Runtime;
using DalteRia.Foundation.V8Runtime.Constants;

namespace DalteRia.Toolkit.Remoting {
    /// <summary>
    /// Server-side helper that runs a SQL command. The parameter values are loaded into rowsets
    /// created for the referenced rowset definitions, and those rowsets are deleted again before
    /// returning.
    /// </summary>
    public class SQLRemotingHelperServer : SQLRemotingHelper {
        public SQLRemotingHelperServer() {
        }

        /// <summary>
        /// Builds the choice list for a remote choices based on the evaluation of
        /// its SQL command received as parameter.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="conn"></param>
        /// <param name="rsTreeDefNode"></param>
        /// <param name="rsDef"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrParamValues"></param>
        /// <param name="strChoiceList"></param>
        /// <returns></returns>
        public bool BuildChoiceList(Application app, Connection conn, RowsetTreeDefNode rsTreeDefNode, RowsetDef rsDef,
                string strSqlCmd, string[] arrParamValues, out string strChoiceList) {
            // Clearing first means that after the call, app.Errors holds only the errors from this
            // call.
            app.Errors.Clear();
            strChoiceList = "";

            // A null connection falls back to the application's data connection.
            if (conn == null) {
                conn = app.DataConnection;
            }

            bool bRes;
            List<FieldDef> listSqlParamField;
            List<FieldDef> listFieldNameOut;
            // strSqlCmd is rewritten by reference, and the rewritten text is what gets executed
            // below.
            ExtractFieldParams(app, rsTreeDefNode, rsDef, ref strSqlCmd, out listSqlParamField, out listFieldNameOut);
            if (listSqlParamField.Count != arrParamValues.Length) {
                // The numbers of params in the arrParamValues array does not match the number of entries in the 
                // SQL command.
                app.Errors.Add((int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, ErrorLevel.Error, 
                    "The number of values doesn't match the SQL command", 
                    "RemoteChoiceHelper");
                // On a count mismatch the command is not run and strChoiceList stays empty.
                bRes = false;
            }
            else {
                Dictionary<RowsetDef, RowsetTuple> dictRs = new Dictionary<RowsetDef, RowsetTuple>(listSqlParamField.Count);

                using (ChoiceList choiceList = app.CreateChoiceList(ChoiceType.List)) {
                    try {
                        // The parameter rowsets are filled before BuildFromDb runs the command.
                        CreateRowsets(app, dictRs, listSqlParamField, arrParamValues);
                        choiceList.BuildFromDb(conn, strSqlCmd, SqlOptimization.Single);
                        strChoiceList = choiceList.List;
                        bRes = true;
                    }
                    catch (OtherErrException ex) {
                        app.Errors.Add(ex.m_iErrCode, ErrorLevel.Error, "Error executing the SQL command\r\n" +
                            strSqlCmd + "\r\n" + conn.ErrorMessage, "SQLRemotingHelperServer.BuildChoiceList");
                        bRes = false;
                    }
                    finally {
                        // Runs on every path. dictRs holds only the rowsets added before a
                        // possible failure inside CreateRowsets.
                        DeleteRowsets(dictRs);
                    }
                }
            }

            return bRes;
        }


        /// <summary>
        /// Builds the choice list for a remote choices based on the evaluation of
        /// its SQL command received as parameter.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="conn"></param>
        /// <param name="fld"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrParamValues"></param>
        /// <param name="strChoiceList"></param>
        /// <returns></returns>
        public bool BuildChoiceList(Application app, Connection conn, Field fld, string strSqlCmd, string[] arrParamValues, out string strChoiceList) {
            RowsetTreeDefNode treeDefNode;
            RowsetDef rsDef;

            // With no field there is no tree node or rowset definition, and both are passed on as
            // null.
            if (fld == null) {
                treeDefNode = null;
                rsDef = null;
            }
            else {
                treeDefNode = fld.Rowset.Node;
                rsDef = fld.Rowset.RowsetDef;
            }
            return BuildChoiceList(app, conn, treeDefNode, rsDef, strSqlCmd, arrParamValues, out strChoiceList);
        }


        /// <summary>
        /// Builds the choice list for a remote choices based on the evaluation of
        /// its SQL command received as parameter.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="conn"></param>
        /// <param name="fldDef"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrParamValues"></param>
        /// <param name="strChoiceList"></param>
        /// <returns></returns>
        public bool BuildChoiceList(Application app, Connection conn, FieldDef fldDef, string strSqlCmd, string[] arrParamValues, out string strChoiceList) {
            // A FieldDef gives no tree node, so null is passed.
            return BuildChoiceList(app, conn, null, fldDef.RowsetDef, strSqlCmd, arrParamValues, out strChoiceList);
        }


        /// <summary>
        /// Executes the SQL command of a onChange remote method.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="rsTreeDefNode"></param>
        /// <param name="fldDef"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrParamValues"></param>
        /// <param name="arrResValues"></param>
        /// <returns></returns>
        public ErrorCode ExecFieldJoin(Connection conn, RowsetTreeDefNode rsTreeDefNode, FieldDef fldDef, string strSqlCmd, string[] arrParamValues, out string[] arrResValues) {
            ErrorCode eRet;

            RowsetDef rsDef = fldDef.RowsetDef;
            Application app;
            arrResValues = null;

            app = fldDef.Application;
            app.Errors.Clear();

            List<FieldDef> listSqlParamField;
            List<FieldDef> listSqlInto;
            ExtractFieldParams(app, rsTreeDefNode, rsDef, ref strSqlCmd, out listSqlParamField, out listSqlInto);

            Dictionary<RowsetDef, RowsetTuple> dictRs;
            RowsetTuple rsTuple;
            Field fld;
            SqlCursor sqlCursor;
            int i;
            bool bIntoPresent = listSqlInto != null;

            if (listSqlParamField.Count != arrParamValues.Length) {
                // The numbers of params in the arrParamValues array does not match the number of entries in the 
                // SQL command.
                app.Errors.Add((int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, ErrorLevel.Error,
                    "The number of values doesn't match the SQL command",
                    "SQLRemotingHelperServer", ObjType.Field, fldDef);
                eRet = ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER;
            }
            else {
                if (conn == null) {
                    conn = app.DataConnection;
                }
                try {
                    using (SqlCommand sqlCmd = conn.SqlCommands.Open(strSqlCmd, SqlOptimization.Single)) {
                        // Capacity covers both the parameter rowsets and the INTO destination
                        // rowsets.
                        int iCntDictRs = listSqlParamField.Count;
                        if (listSqlInto != null) {
                            iCntDictRs += listSqlInto.Count;
                        }
                        dictRs = new Dictionary<RowsetDef, RowsetTuple>(iCntDictRs);
                        try {
                            // Create the rowsets and then fill in only the params i.e. the ones in the FROM clause
                            // with the values passed through the arguments.
                            CreateRowsets(app, dictRs, listSqlParamField, arrParamValues);
                            // If execution fails, listSqlInto is left as extracted and
                            // arrResValues stays null.
                            eRet = (ErrorCode)sqlCmd.Execute(out sqlCursor);
                            if (eRet == ErrorCode.SUCCESS) {
                                using (sqlCursor) {
                                    if (listSqlInto != null) {
                                        // Create the destination rowset and fetch the result of the SQL command.
                                        CreateRowsets(app, dictRs, listSqlInto, null);
                                    }
                                    else {
                                        // Without INTO, the destination fields come from the
                                        // cursor description, so there is one entry per result
                                        // column.
                                        listSqlInto = CreateDestFieldFromDesc(sqlCursor, rsDef);
                                    }

                                    // Only the first row is read. NO_DATA_FOUND leaves
                                    // arrResValues null.
                                    eRet = (ErrorCode)sqlCursor.Fetch();
                                    if (eRet == ErrorCode.SUCCESS) {
                                        // Get the results of the SQL command.
                                        arrResValues = new string[listSqlInto.Count];
                                        i = 0;
                                        if (bIntoPresent) {
                                            // The INTO clause is present, so the result values are in fields
                                            // referred in the dictionary dictRs.
                                            foreach (FieldDef resFld in listSqlInto) {
                                                rsTuple = dictRs[resFld.RowsetDef];
                                                fld = rsTuple.m_rs.Fields[resFld.Name];
                                                arrResValues[i++] = fld.Value;
                                            }
                                        }
                                        else {
                                            // The INTO clause is not present so let's get the result values
                                            // via the SqlCursor object.
                                            foreach (FieldDef resFld in listSqlInto) {
                                                // Column i corresponds to listSqlInto[i]. The loop
                                                // variable serves only to run the loop once per
                                                // column.
                                                arrResValues[i] = sqlCursor.GetColumnValue(i);
                                                i++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally {
                            // Deletion happens only after the INTO values were copied out of these
                            // rowsets into arrResValues.
                            DeleteRowsets(dictRs);
                        }
                        // NO_DATA_FOUND is returned to the caller without logging an error.
                        switch (eRet) {
                            case ErrorCode.SUCCESS:
                            case ErrorCode.NO_DATA_FOUND:
                                break;
                            default:
                                app.Errors.Add((int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, ErrorLevel.Error,
                                    "Error executing the SQL command\r\n" + strSqlCmd + "\r\n" +
                                    conn.ErrorMessage, "SQLRemotingHelperServer.BuildChoiceList", ObjType.Field, fldDef);
                                break;
                        }
                    }
                }
                catch (OtherErrException ex) {
                    app.Errors.Add(ex.m_iErrCode, ErrorLevel.Error, "Error executing the SQL command\r\n" +
                        strSqlCmd + "\r\n" + conn.ErrorMessage, "SQLRemotingHelperServer.BuildChoiceList", ObjType.Field, 
                        fldDef);
                    eRet = (ErrorCode)ex.m_iErrCode;
                }
            }

            return eRet;
        }


        /// <summary>
        /// Executes the SQL command of a onChange remote method.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="fld"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrParamValues"></param>
        /// <param name="arrResValues"></param>
        /// <returns></returns>
        public ErrorCode ExecFieldJoin(Connection conn, Field fld, string strSqlCmd, string[] arrParamValues, out string[] arrResValues) {
            // Takes the tree node from the field's rowset and the definition from the field
            // itself.
            return ExecFieldJoin(conn, fld.Rowset.Node, fld.FieldDef, strSqlCmd, arrParamValues, out arrResValues);
        }
    }
}
