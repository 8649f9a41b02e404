using System;
using System.Collections.Generic;
using System.Linq;

namespace DalteRia.Toolkit.Remoting
{
    /// <summary>
    /// ProxyBase is base class for Client-side Data Access class.
    /// This class is derived from ITransactionDataAccess and ISBDataAccess,
    /// and provides a skelton of encapsulation of remote Data Access.
    /// Every class which communicates with Server-sid library has this class
    /// as its base.
    /// </summary>
    /// 
    public abstract class ProxyBase : ITransactionDataAccess, ISBDataAccess, IDisposable
    {
        // ProxyBase class has a reference only to the Application object.
        // All references to other objects are implicit in the Application reference.
        protected Application m_app;

        // Handling reentrancy problem - semi-crude, but usable
        private bool m_bNoReEntry;

        /// <summary>
        /// Abstract method for loading a set of hierarchically organized
        /// transaction data in a single method call.
        /// </summary>
        /// 
        // using Rowset for representation of a set of hierarchically organized
        // transaction data will be difficult, since application Rowset most likely
        // have some custom data decorating the original data.
        // instead, temporary return bare data (hierarchic SerializableRowset assigned in a RowsetTree)
        public abstract int LoadTransactionData(RowsetTree rowsetTree, string[] arrKeyValues, out SerializableError[] arrErrors);


        /// <summary>
        /// Abstract method for loading child data of a selected data line
        /// when reading a flat hierarchy data in a delayed fashion.
        /// </summary>
        /// <returns>0 for success, nonzero for failure</returns>
        public abstract int? LoadDelayedTransactionData(Rowset rowset, RowsetTreeDefNode node, bool bOneLevelDelay, string[] arrPK, out SerializableError[] arrErrors);



        /// <summary>
        /// Abstract method for saving a set of hierarchically organized
        /// transaction data in a single method call.
        /// </summary>
        /// <param name="rowsetTree">
        /// Root data structure which represents a set of hierarchically
        /// organized transaction data.
        /// </param>
        /// <param name="bAllLines">
        /// (see RowsetTreeDef.Save())
        /// </param>
        /// <returns>
        /// 0 for success, non-zero for failure.
        /// </returns>
        public abstract int SaveTransactionData(RowsetTree rowsetTree, bool bAllLines, out SerializableError[] arrErrors);


        /// <summary>
        /// Abstract method for reading a flat hierarchy of reference data using
        /// a generic WHERE clause.
        /// </summary>
        /// 
        public abstract int ReadUsingWhereClause(RowsetTree rsTreeSB, string strSqlCmd, string[] arrParamName, FieldType[] arrParamType, string[] arrParamValue, out SerializableError[] arrErrors);

        /// <summary>
        /// Abstract method for reading a flat hierarchy of reference data by
        /// matching the top node of a transaction flat hierarchy RowsetTreeDef,
        /// and of a specified FilterClause.
        /// </summary>
        /// 
        public abstract int ReadUsingFilter(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, SBFilterClause filterClauseSearch, out SerializableError[] arrErrors);


        /// <summary>
        /// Abstract method for reading a flat hierarchy of reference data using
        /// a specified macro.
        /// </summary>
        /// 
        public abstract int ReadUsingMacro(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, string strMacroName, string[] arrParamValue, out SerializableError[] arrErrors);

        /// <summary>
        /// Abstract method for reading a field choice list from the Server-side.
        /// </summary>
        /// 
        public abstract bool? ReadFieldChoiceList(Application app, string strFieldName, string[] arrValues, out string strChoiceList, out SerializableError[] arrErrors);


        /// <summary>
        /// Abstract method for executing a field join from the Server-side.
        /// </summary>
        /// <returns>
        /// Null if a given fieldJoin proc name cannot be found.
        /// 0 for success, non-zero for error code.
        /// </returns>
        public abstract int? ExecFieldJoin(Application app, string strFieldName, string strNodeName, string[] arrInpValues, out string[] arrResValues, out SerializableError[] arrErrors);


        /// <summary>
        /// Constructor - hooks repository events.
        /// </summary>
        public ProxyBase(Application app)
        {
            // The proxy keeps only this reference; every other object is reached through the
            // Application, and the three handlers hooked below stay live until Dispose unhooks
            // them.
            m_app = app;
            m_app.FldBeforeReadChoiceList += new FldBeforeReadChoiceListEventHandler(m_app_FldBeforeReadChoiceList);
            m_app.FldBeforeJoin += new FldBeforeJoinEventHandler(m_app_FldBeforeJoin);
            m_app.DbBeforeReadingUnreadChild += new DbBeforeReadingUnreadChildEventHandler(m_app_DbBeforeReadingUnreadChild);
            m_bNoReEntry = false;
        }


        /// <summary>
        /// Dispose method - unhook repository events.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose may run more than once; after the first call m_app is null and nothing
            // further happens.
            if (m_app != null)
            {
                // Handlers are unhooked only while the Application is still attached; a detached
                // Application just has its reference dropped.
                if (!(m_app.IsDetached))
                {
                    m_app.FldBeforeReadChoiceList -= new FldBeforeReadChoiceListEventHandler(m_app_FldBeforeReadChoiceList);
                    m_app.FldBeforeJoin -= new FldBeforeJoinEventHandler(m_app_FldBeforeJoin);
                    m_app.DbBeforeReadingUnreadChild -= new DbBeforeReadingUnreadChildEventHandler(m_app_DbBeforeReadingUnreadChild);
                }

                m_app = null;
            }
        }

        /// <summary>
        /// Handler for FldBeforeJoin event.
        /// </summary>
        /// 
        private void m_app_FldBeforeJoin(object sender, FieldEventArgs e)
        {
            // A null result means the join procedure was not found on the server, and then the
            // event state is left untouched so the standard local join can run.
            if (HandleRemoteFieldJoin(e.Field) is ErrorCode theErr)
            {
                switch (theErr)
                {
                    case ErrorCode.None:
                        e.EventState = EventState.Join;
                        break;
                    default:
                        e.EventState = EventState.Error;
                        break;
                }
            }
        }

        /// <summary>
        /// Handler for DbBeforeReadingUnreadChild event.
        /// </summary>
        private void m_app_DbBeforeReadingUnreadChild(object sender, DbDelayReadingEventArgs e)
        {
            // Null from the remote read leaves the event untouched for local handling; any
            // non-null code, success or failure, marks the read as handled.
            if (HandleRemoteDelayReading(e.Rowset, e.Node, e.OneLevelDelay) != null)
            {
                e.EventState = EventState.Join;
            }
        }

        /// <summary>
        /// Handler for FldBeforeChoiceList event.
        /// </summary>
        private void m_app_FldBeforeReadChoiceList(object sender, FieldDefEventArgs e)
        {
            // Starts as false so that a reentrant call, which skips the remote read, still marks
            // the event as handled.
            bool? bRemote = false;

            // Reading a choice list remotely can raise this same event again; the flag stops the
            // nested call from going back to the server.
            if (!m_bNoReEntry)
            {
                m_bNoReEntry = true;
                try
                {
                    bRemote = HandleRemoteFieldChoiceList(e.FieldDef);

                    // If no error of this event, this app-level handler do the standard job.
                    // Otherwise, simply blocking the event to skip pop-up error window.
                    if (bRemote == false)
                    {
                        // A failed remote read leaves an empty list rather than a stale one.
                        e.FieldDef.ChoiceList.List = "";
                    }
                }
                finally
                {
                    // Cleared in finally so an exception does not leave every later choice-list
                    // request blocked.
                    m_bNoReEntry = false;
                }
            }

            // Only a null result, where no remote procedure applied, lets the event continue to
            // the local handler.
            if (bRemote != null)
            {
                e.EventState = EventState.Join;
            }
        }


        /// <summary>
        /// Method for transferring the back FldChoiceList data from the Server-side.
        /// </summary>
        protected virtual bool? HandleRemoteFieldChoiceList(FieldDef fldDef)
        {
            // Stays false when the field has no choice-list atom or the query atom does not exist,
            // so the caller blanks the list in that case.
            bool? bValidFound = false;



            Application app = fldDef.Application;
            // Errors are cleared first so the list afterwards holds only what the server sent back
            // for this read.
            app.Errors.Clear();

            string strChoiceListAtomName = fldDef.ChoiceListAtomName;


            if (!(string.IsNullOrEmpty(strChoiceListAtomName)))
            {
                if (app.IsAtomExist(strChoiceListAtomName, AtomType.Query))
                {
                    string strWhereInp = app.GetAtomText(strChoiceListAtomName, AtomType.Query);

                    SQLRemotingHelperClient sqlHelper = new SQLRemotingHelperClient();
                    string[] arrValues;
                    bValidFound = sqlHelper.ExtractParams(fldDef, ref strWhereInp, out arrValues);

                    if (bValidFound == true) //True means params successfully extracted
                    {
                        // The server identifies the field as "RowsetDefName.FieldName", for
                        // example "Order.Customer".
                        string strFldName = fldDef.RowsetDef.Name + "." + fldDef.Name;

                        string strChoiceList;
                        
                        bValidFound = ReadFieldChoiceList(app, strFldName, arrValues, out strChoiceList, out SerializableError[] arrErrors);

                        //Recover Errors on client side that were saved on server side 
                        TransferErrorList(app, arrErrors);

                        // Only true gives the server's text; false and null both leave an empty
                        // list.
                        fldDef.ChoiceList.List = (bValidFound == true ? strChoiceList : "");
                    }
                }
            }

            return bValidFound;
        }

        /// <summary>
        /// Method for executing a remote field join.
        /// </summary>
        protected virtual ErrorCode? HandleRemoteFieldJoin(Field fld)
        {
            // A field with no usable join atom reports None, so the handler sets Join without any
            // server call.
            ErrorCode? theErr = ErrorCode.None;
            Application app = fld.Application;
            app.Errors.Clear();
            var strJoinAtomName = fld.FieldDef.JoinAtomName;

            if (!string.IsNullOrEmpty(strJoinAtomName) && app.IsAtomExist(strJoinAtomName, AtomType.Query))
            {
                var strJoinQuery = app.GetAtomText(strJoinAtomName, AtomType.Query);
                var sqlHelper = new SQLRemotingHelperClient();

                if (sqlHelper.ExtractParams(fld, ref strJoinQuery, out string[] arrInpValues, out List<FieldDef> resFlds))
                {
                    var co = fld.Rowset.Node;
                    var by = fld.FieldDef;
                    var strFldName = $"{by.RowsetDef.Name}.{by.Name}";
                    // A field whose rowset has no tree node sends an empty node name.
                    var strNodeName = co == null ? "" : $"{co.RowsetDef.Name}.{co.Name}";
                    var iErrCode = ExecFieldJoin(app, strFldName, strNodeName, arrInpValues, out string[] arrResValues, out SerializableError[] arrErrors);

                    // If a given fieldJoin proc name cannot be found, returns null
                    // 0 = No Error
                    // non-0 = database engine error code
                    theErr = iErrCode == null ? (ErrorCode?)null : (ErrorCode)iErrCode;
                    TransferErrorList(app, arrErrors);

                    // propagate the joined result data either to the field values for the
                    // primary (leaf level) foreign keys, or to the text values for the
                    // lookup joined text fields, to the client-side transfers.
                    if (theErr == ErrorCode.None)
                    {
                        // Results are applied only when the server reports no error; a mismatch
                        // against the target fields becomes InvalidTargetFields.
                        if (!sqlHelper.ApplyFieldJoinResult(fld, strJoinQuery, arrResValues, resFlds))
                            theErr = ErrorCode.InvalidTargetFields;
                    }
                }
                else
                {
                    theErr = ErrorCode.InvalidTargetFields;
                }
            }

            return theErr;
        }


        /// <summary>
        /// Method for construct client-side ErrorList object from SerializableError object.
        /// </summary>
        private void TransferErrorList(Application app, SerializableError[] arrErrors)
        {
            // The server may return no error array at all, which is treated as no errors.
            if (arrErrors != null)
            {
                foreach (SerializableError err in arrErrors)
                {
                    err.AddToErrors(app);
                }
            }
        }


        /// <summary>
        /// Method for handling delay-loading of a rowset line data from the
        /// Server-sid.
        /// </summary>
        /// 
        protected virtual ErrorCode? HandleRemoteDelayReading(Rowset rowset, RowsetTreeDefNode node, bool bOneLevelDelay)
        {
            ErrorCode? theErr = ErrorCode.None;
            Application app = rowset.Application;
            app.Errors.Clear();

            // Look for whether the parent rowset has any remote loaded transaction data with
            // current line - that is, the transaction data whose total hierarchy information
            // (all the primary keys) is PK values of the current line of the parent rowset.
            // This info (PK values) serves as an identifier
            // what transaction hierarchy to load, when the parent rowset has been previously
            // been loaded with a remote hierarchic transaction data.
            string[] arrPK = Util.BuildFlatHierarchyPrimaryKey(rowset, true, false);
            int? iErrCode = LoadDelayedTransactionData(rowset, node, bOneLevelDelay, arrPK, out SerializableError[] arrErrors);

            theErr = iErrCode == null ? (ErrorCode?)null : (ErrorCode)iErrCode;
            TransferErrorList(app, arrErrors);

            return theErr;
        }


        /// <summary>
        /// Method for restoring already selected lines to nodes, from a hash table
        /// containing node names (as keys) and PK values (as values).
        /// </summary>
        /// 
        private void RestoreSelectedLines(Rowset rowset, Dictionary<string, object[]> hashPkValues)
        {
            // Restoring needs a live rowset; a detached one after the save is reported as an
            // argument error.
            if (rowset == null || rowset.IsDetached)
            {
                throw new System.ArgumentException("Rowset is null or detached");
            }

            rowset.Select();

            // Children are visited only when their parent's node name was recorded, so a rowset
            // missing from the saved table ends the descent down that branch.
            if (hashPkValues.TryGetValue(rowset.RowsetDef.Name, out object[] pkValues))
            {
                // A null entry means no line was selected before the save, so selection on this
                // rowset is left as it is.
                if (pkValues != null)
                {
                    rowset.FindUsingPrimaryKey(0, false, false, false, pkValues);
                }

                // Children are visited in reverse order; each visit selects its rowset, so the
                // first child ends up selected last.
                foreach (Rowset childRowset in rowset.ChildRowsets.Reverse<Rowset>())
                {
                    RestoreSelectedLines(childRowset, hashPkValues);
                }
            }

            return;
        }


        /// <summary>
        /// Method for saving currently selected lines from nodes, into a hash table
        /// containing node names (as keys) and PK values (as values).
        /// </summary>
        /// 
        private void SaveSelectedLines(Rowset rowset, Dictionary<string, object[]> hashPkValues)
        {
            List<Object> pkValues = null;

            // An empty rowset or one with no current line is recorded as null so that restoring
            // skips it.
            if (rowset.LineCount > 0 && rowset.CurrentLine != -1)
            {
                pkValues = new List<Object>();
                foreach (Field fld in rowset.Fields)
                {
                    if (fld.FieldDef.IsPrimaryKey)
                    {
                        pkValues.Add(fld.Value);
                    }
                }
            }

            // Add throws on a duplicate key, so two rowsets in the tree sharing a RowsetDef name
            // make the save fail before any data is sent.
            hashPkValues.Add(rowset.RowsetDef.Name, pkValues == null ? null : pkValues.ToArray());

            foreach (Rowset childRowset in rowset.ChildRowsets)
            {
                SaveSelectedLines(childRowset, hashPkValues);
            }

            return;
        }


        /// <summary>
        /// Explicit interface member implementation.
        /// Wraps the type-unsafe function argument and return value
        /// of remote-callable client-side interface method
        /// </summary>
        int ITransactionDataAccess.LoadTransactionData(RowsetTree rowsetTree, string[] arrKeyValues)
        {
            rowsetTree.Application.Errors.Clear();
            int iResult = LoadTransactionData(rowsetTree, arrKeyValues, out SerializableError[] arrErrors);
            TransferErrorList(rowsetTree.Application, arrErrors);

            return iResult;
        }
        int ITransactionDataAccess.SaveTransactionData(RowsetTree rowsetTree, bool bAllLines, out string strDBErrMessage)
        {
            rowsetTree.Application.Errors.Clear();

            Dictionary<string, object[]> hashPkValues = new Dictionary<string, object[]>();
            // Selections are recorded before saving because the save can move the current lines;
            // they are put back by primary key afterwards.
            SaveSelectedLines(rowsetTree.RootRowset, hashPkValues);

            {
                int iResult = SaveTransactionData(rowsetTree, bAllLines, out SerializableError[] arrErrors);
                // Restoring happens before errors are transferred, so finding lines again cannot
                // clear the server's errors.
                RestoreSelectedLines(rowsetTree.RootRowset, hashPkValues);

                if (iResult == (int)ErrorCode.None) // The method returns zero, interprets as TRUE
                {
                    strDBErrMessage = "";
                }
                else
                {
                    // Only the first server error becomes the message; a failure that returns no
                    // errors, or no error array, gives an empty message.
                    strDBErrMessage = (arrErrors == null || arrErrors.Length == 0 ? "" : arrErrors[0].Msg);
                }

                TransferErrorList(rowsetTree.Application, arrErrors);
                return iResult;
            }
        }


        int ISBDataAccess.ReadUsingWhereClause(RowsetTree rsTreeSB, string strSqlCmd, string[] arrParamName, FieldType[] arrParamType, string[] arrParamValue)
        {
            rsTreeSB.Application.Errors.Clear();
            int iResult = ReadUsingWhereClause(rsTreeSB, strSqlCmd, arrParamName, arrParamType, arrParamValue, out SerializableError[] arrErrors);
            TransferErrorList(rsTreeSB.Application, arrErrors);

            return iResult;
        }


        int ISBDataAccess.ReadUsingFilter(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, SBFilterClause filterClauseSearch)
        {
            rsTreeSB.Application.Errors.Clear();
            int iResult = ReadUsingFilter(rsTreeSB, rsTreeDefTrans, filterClauseGlobal, filterClauseSearch, out SerializableError[] arrErrors);
            TransferErrorList(rsTreeSB.Application, arrErrors);

            return iResult;
        }


        int ISBDataAccess.ReadUsingMacro(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, Macro macro, string[] arrParamValue)
        {
            rsTreeSB.Application.Errors.Clear();

            // Only the macro's unique name crosses to the server, not the Macro object.
            string strMacroName = macro.UniqueName;
            int iResult = ReadUsingMacro(rsTreeSB, rsTreeDefTrans, filterClauseGlobal, strMacroName, arrParamValue, out SerializableError[] arrErrors);
            TransferErrorList(rsTreeSB.Application, arrErrors);

            return iResult;
        }
    }
}
