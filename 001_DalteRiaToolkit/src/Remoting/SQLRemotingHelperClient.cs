using System.Collections.Generic;
using System.Windows.Forms;

using DalteRia.Foundation.V8Metadata;
using DalteRia.Foundation.V8Runtime;
using DalteRia.Foundation.V8Runtime.Constants;

namespace DalteRia.Toolkit.Remoting {
    /// <summary>
    /// Client-side helper that works out the rowset tree node and rowset definition from a Field or
    /// FieldDef and delegates SQL parameter handling to the base class.
    /// </summary>
    public class SQLRemotingHelperClient : SQLRemotingHelper {
        #region Ctor
        /// <summary>
        /// Constructor for SQLRemotingHelperClient
        /// </summary>
        public SQLRemotingHelperClient() {
        }
        #endregion

        /// <summary>
        /// Extracts and evaluates the parameters in a SQL command.
        /// </summary>
        /// <param name="fldDef"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrValues"></param>
        /// <returns></returns>
        public bool ExtractParams(FieldDef fldDef, ref string strSqlCmd, out string[] arrValues) {
            List<FieldDef> listFieldInto;
            bool bFound;
            // A FieldDef alone gives no rowset tree node, so null is passed. The INTO field list
            // is produced but dropped by this overload.
            bFound = base.ExtractParams(fldDef.Application, null, fldDef.RowsetDef, ref strSqlCmd, out arrValues, out listFieldInto);
            return bFound;
        }

        /// <summary>
        /// Extracts the parameters of a SQL command and evaluates their values.
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrValues"></param>
        /// <returns></returns>
        public bool ExtractParams(Field fld, ref string strSqlCmd, out string[] arrValues) {
            List<FieldDef> listFieldInto;
            bool bRes;
            // Same as the four-argument overload, but the INTO field list is discarded.
            bRes = ExtractParams(fld, ref strSqlCmd, out arrValues, out listFieldInto);
            return bRes;
        }

        /// <summary>
        /// Extracts the parameters of a SQL command and evaluates their values.
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrValues"></param>
        /// <param name="listFieldInto"></param>
        /// <returns></returns>
        public bool ExtractParams(Field fld, ref string strSqlCmd, out string[] arrValues, out List<FieldDef> listFieldInto) {
            RowsetTreeDefNode treeDefNode;
            RowsetDef rsDef;
            bool bRes;

            treeDefNode = fld.Rowset.Node;
            rsDef = fld.Rowset.RowsetDef;
            bRes = ExtractParams(fld.Application, treeDefNode, rsDef, ref strSqlCmd, out arrValues, out listFieldInto);
            return bRes;
        }

        /// <summary>
        /// Writes the result of executing the SQL command originated from a 
        /// SuggestList from the server in the field itself (and in the fields 
        /// specified in the SQL command i.e. the ones after the the INTO clause).
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="strSqlCmd"></param>
        /// <param name="arrResValues"></param>
        /// <param name="listDestFld"></param>
        /// <returns></returns>
        public bool ApplyFieldJoinResult(Field fld, string strSqlCmd, string[] arrResValues, List<FieldDef> listDestFld) {
            Application app;
            RowsetTreeDefNode treeDefNode;
            RowsetDef rsDef;
            bool bRes;

            app = fld.Application;
            treeDefNode = fld.Rowset.Node;
            rsDef = fld.FieldDef.RowsetDef;

            // In case the array of result values does not contain the number of
            // values expected, then do not complete the operation and give back 
            // the control to the user.
            if (listDestFld.Count != arrResValues.Length) {
                app.Errors.Add((int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, ErrorLevel.Error,
                    "The number of values doesn't match the SQL command", "SQLRemotingHelperClient", ObjType.Field,
                    fld.FieldDef);
                bRes = false;
            }
            else {
                bRes = true;
                int i = 0;
                Rowset destRs;
                Field destFld;
                // Values are matched by position: arrResValues[i] goes to the i-th entry of
                // listDestFld, so both must be in the same order.
                foreach (FieldDef destFldDef in listDestFld) {
                    destRs = destFldDef.RowsetDef.ActiveRowset;
                    if (destRs != null) {
                        destFld = destRs.Fields[destFldDef.Name];
                        destFld.Value = arrResValues[i++];
                    }
                    else {
                        // Stops at the first destination without an active rowset. Fields earlier
                        // in the list keep the values already written, and nothing is rolled back.
                        app.Errors.Add((int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, ErrorLevel.Error, "No active rowset found for the field '" + 
                            destFldDef.RowsetDef.Name + "." + destFldDef.Name + "'", "SQLRemotingHelperClient",
                            ObjType.Field, fld.FieldDef);
                        bRes = false;
                        break;
                    }
                }
            }

            return bRes;
        }
    }
}
