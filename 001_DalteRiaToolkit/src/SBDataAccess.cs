/*
 * Reads rows into a RowsetTree by turning a filter clause or a macro into one parameterized SELECT
 * and running it. The ReadUsingFilter and ReadUsingMacro overloads of SBDataAccessDefault ask
 * SBDataAccessHelper for the SQL text and three aligned arrays of parameter names, types and
 * values. They then pass these to ReadUsingWhereClause, which binds, executes and fetches. Around
 * execution it raises three events in order, so handlers can rewrite the SQL text, act on the
 * opened command, and react after the read. The helper builds WHERE fragments from filter clauses,
 * and when a filter touches rowsets other than the first one it wraps the filter in a correlated
 * EXISTS subquery joined along the tree.
 */
using System;
using System.Collections.Generic;

namespace DalteRia.Toolkit {
    /// <summary>
    /// Both the filter and macro paths in this class end in the virtual ReadUsingWhereClause, so a
    /// subclass can change the read itself while keeping the events.
    /// </summary>
    public class SBDataAccessDefault : ISBDataAccess {
        /// <summary>
        /// Event data for SBValidSqlCommand: it carries the connection and tree chosen for the read
        /// and a writable SQL text. ReadUsingWhereClause reads that text back after the event, so a
        /// handler can replace the statement before it is opened.
        /// </summary>
        public class SBValidSqlCommandArgs : EventArgs {
            private Connection m_conn;
            private RowsetTree m_rsTree;
            private String m_strSqlCmd;

            public SBValidSqlCommandArgs(Connection conn, RowsetTree rsTree, String strSqlCmd) {
                m_conn = conn;
                m_rsTree = rsTree;
                m_strSqlCmd = strSqlCmd;
            }

            public Connection Connection {
                get { return m_conn; }
            }
            public RowsetTree RowsetTree {
                get { return m_rsTree; }
            }
            public String SqlCommandText {
                get { return m_strSqlCmd; }
                set { m_strSqlCmd = value; }
            }
        }
        /// <summary>
        /// Event data for SBBeforeSqlExec, raised after all parameters are bound; handlers receive
        /// the opened command and can act on it before Execute.
        /// </summary>
        public class SBBeforeSqlExecArgs : EventArgs {
            private RowsetTree m_rsTree;
            private SqlCommand m_sqlCmd;

            public SBBeforeSqlExecArgs(RowsetTree rsTree, SqlCommand sqlCmd) {
                m_rsTree = rsTree;
                m_sqlCmd = sqlCmd;
            }

            public RowsetTree RowsetTree {
                get { return m_rsTree; }
            }
            public SqlCommand SqlCommand {
                get { return m_sqlCmd; }
            }
        }

        /// <summary>
        /// Event data for SBAfterRead, raised once the command has run and, on success, the rows
        /// have been fetched into the tree.
        /// </summary>
        public class SBAfterReadArgs : EventArgs {
            private RowsetTree m_rsTree;
            public SBAfterReadArgs(RowsetTree rsTree) {
                m_rsTree = rsTree;
            }
            public RowsetTree RowsetTree {
                get { return m_rsTree; }
            }
        }

        public delegate void SBValidSqlCommandEventHandler(object sender, SBValidSqlCommandArgs e);
        public delegate void SBBeforeSqlExecEventHandler(object sender, SBBeforeSqlExecArgs e);
        public delegate void SBAfterReadEventHandler(object sender, SBAfterReadArgs e);

        public event SBValidSqlCommandEventHandler SBValidSqlCommand;
        public event SBBeforeSqlExecEventHandler SBBeforeSqlExec;
        public event SBAfterReadEventHandler SBAfterRead;

        /// <summary>
        /// Fallback connection for the overloads that take none; ReadUsingWhereClause still prefers
        /// the root rowset node's own connection when that is set.
        /// </summary>
        protected Connection m_conn;

        public SBDataAccessDefault(Connection conn) {
            m_conn = conn;
        }

        /// <summary>
        /// Invokes the handlers synchronously on the caller's thread; because it is virtual, a
        /// subclass can intercept or suppress the event.
        /// </summary>
        protected virtual void OnSBValidSqlCommand(SBValidSqlCommandArgs e) {
            if (SBValidSqlCommand != null) {
                SBValidSqlCommand(this, e);
            }
        }

        protected virtual void OnSBBeforeSqlExec(SBBeforeSqlExecArgs e) {
            if (SBBeforeSqlExec != null) {
                SBBeforeSqlExec(this, e);
            }
        }

        protected virtual void OnSBAfterRead(SBAfterReadArgs e) {
            if (SBAfterRead != null) {
                SBAfterRead(this, e);
            }
        }

        /// <summary>
        /// Runs strSqlCmd with the given parameters and loads the result into rsTreeSB. The three
        /// arrays are matched by position, so element i of each describes one parameter; they must
        /// be non-null and equally long. Returns the Execute result when it is non-zero, otherwise
        /// the fetch result, with a fetch result of 30 reported as 0.
        /// </summary>
        public virtual int ReadUsingWhereClause(Connection conn, RowsetTree rsTreeSB, String strSqlCmd,
            String[] arrParamName, FieldType[] arrParamType, String[] arrParamValue) {
            int iParamCount = arrParamName.Length;
            int iResult = 0;
            Application app;
            SqlCommand sqlCmd;
            SqlCursor rsCur;

            // The length checks run before any event or database call, so a mismatch leaves the
            // tree and the connection untouched.
            if (iParamCount != arrParamValue.Length) {
                throw new ArgumentException("arrParamName and arrParamValue must have the same length");
            }
            if (iParamCount != arrParamType.Length) {
                throw new ArgumentException("arrParamName and arrParamType must have the same length");
            }
            app = rsTreeSB.Application;
            // The root rowset node's connection wins over the argument; conn is used only when the
            // node has none, and that choice is also what the first event receives.
            conn = rsTreeSB.RootRowset.Node.Connection ?? conn;
            SBValidSqlCommandArgs argEvValid = new SBValidSqlCommandArgs(conn, rsTreeSB, strSqlCmd);
            OnSBValidSqlCommand(argEvValid);
            // Reading the text back picks up any rewrite made by an SBValidSqlCommand handler;
            // with no handler the original text is kept.
            strSqlCmd = argEvValid.SqlCommandText;
            // Opened with DynamicReadOnly; the using block below disposes the command on every
            // exit, including an exception from a handler or from Execute.
            sqlCmd = conn.SqlCommands.Open(strSqlCmd, SqlOptimization.DynamicReadOnly);

            using (sqlCmd) {
                // Parameters are bound by name in array order; e.g. a filter with one Between
                // yields names $P1 and $P2, which take the first and second values.
                for (int i = 0; i < iParamCount; ++i) {
                    sqlCmd.SetParameterValue(arrParamName[i], arrParamValue[i], arrParamType[i]);
                }

                SBBeforeSqlExecArgs argEvBefore = new SBBeforeSqlExecArgs(rsTreeSB, sqlCmd);
                OnSBBeforeSqlExec(argEvBefore);

                // A non-zero Execute result skips the fetch entirely, and that code is what the
                // method returns.
                iResult = sqlCmd.Execute(out rsCur);
                if (iResult == 0) {
                    using (rsCur) {
                        // The cursor is disposed as soon as FetchLinesFromDb returns, before the
                        // after-read event is raised.
                        iResult = rsTreeSB.FetchLinesFromDb(rsCur, true, false);
                        // A fetch result of 30 counts as success and becomes 0; any other non-zero
                        // fetch result is returned unchanged.
                        if (iResult == 30) {
                            iResult = 0;
                        }
                    }
                }

                // SBAfterRead fires whether Execute and the fetch succeeded or returned an error
                // code, but not when an exception escapes earlier.
                SBAfterReadArgs argEvAfter = new SBAfterReadArgs(rsTreeSB);
                OnSBAfterRead(argEvAfter);
            }

            return iResult;
        }

        /// <summary>
        /// Same read on the constructor's connection; the root node's own connection still takes
        /// precedence inside the called overload.
        /// </summary>
        public int ReadUsingWhereClause(RowsetTree rsTreeSB, String strSqlCmd,
            String[] arrParamName, FieldType[] arrParamType, String[] arrParamValue) {
            return ReadUsingWhereClause(m_conn, rsTreeSB, strSqlCmd, arrParamName, arrParamType, arrParamValue);
        }

        /// <summary>
        /// Reads the rows that match both filters. The global and search clauses are ANDed into one
        /// clause, turned into SQL with BuildFilterSqlCommand, and run through
        /// ReadUsingWhereClause; rsTreeDefTrans is a second tree where referenced rowsets are also
        /// looked up.
        /// </summary>
        public virtual int ReadUsingFilter(Connection conn, RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, 
            SBFilterClause filterClauseGlobal, SBFilterClause filterClauseSearch) {
            int iResult = 0;

            // A null connection is replaced by the application's DataConnection before the SQL is
            // built and the read is run.
            if (conn == null) {
                conn = rsTreeSB.Application.DataConnection;
            }

            SBFilterClause filterClause;
            String[] arrParamName;
            FieldType[] arrParamType;
            String[] arrParamValue;
            String strSqlCmd;

            // The combined clause drives both the SQL text and the parameter arrays, so the values
            // bound at read time are the ones copied from this clause, placed after any root
            // parameters.
            filterClause = SBFilterClause.CombineFilterClause(FilterAndOr.And, filterClauseGlobal, filterClauseSearch);
            strSqlCmd = SBDataAccessHelper.BuildFilterSqlCommand(conn, rsTreeSB.RowsetTreeDef, rsTreeDefTrans,
                filterClause, out arrParamName, out arrParamType, out arrParamValue);
            iResult = ReadUsingWhereClause(conn, rsTreeSB, strSqlCmd, arrParamName, arrParamType, arrParamValue);

            return iResult;
        }

        public int ReadUsingFilter(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal,
            SBFilterClause filterClauseSearch) {
            return ReadUsingFilter(m_conn, rsTreeSB, rsTreeDefTrans, filterClauseGlobal, filterClauseSearch);
        }

        /// <summary>
        /// Reads using a stored macro: BuildMacroSqlCommand merges the root node's WHERE, the
        /// global filter and the macro's WHERE and returns the full parameter arrays. arrParamValue
        /// supplies the macro's argument values in declared order. Unlike ReadUsingFilter, conn is
        /// passed on unchanged here; only the builder substitutes the DataConnection for its own
        /// use.
        /// </summary>
        public virtual int ReadUsingMacro(Connection conn, RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans,
            SBFilterClause filterClauseGlobal, Macro macro, String[] arrParamValue) {
            int iResult = 0;

            String strSqlCmd;
            String[] arrParamName;
            FieldType[] arrParamType;
            String[] arrAllParamValue;

            strSqlCmd = SBDataAccessHelper.BuildMacroSqlCommand(conn, rsTreeSB.RowsetTreeDef, rsTreeDefTrans,
                filterClauseGlobal, macro, arrParamValue, out arrParamName, out arrParamType, out arrAllParamValue);
            iResult = ReadUsingWhereClause(conn, rsTreeSB, strSqlCmd, arrParamName, arrParamType, arrAllParamValue);

            return iResult;
        }

        public int ReadUsingMacro(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal,
            Macro macro, String[] arrParamValue) {
            return ReadUsingMacro(m_conn, rsTreeSB, rsTreeDefTrans, filterClauseGlobal, macro, arrParamValue);
        }
    }

    public static class SBDataAccessHelper {
        /// <summary>
        /// Recursively turns a filter clause into WHERE text without the WHERE keyword, filling
        /// arrParamName and arrParamType from iIndexParam onward. Because iIndexParam is passed by
        /// ref through the recursion, parameter numbers keep rising across sibling and nested
        /// clauses, so no two placeholders share a name. The arrays must already be large enough
        /// for every slot the clause uses.
        /// </summary>
        public static string BuildFilterClause(Connection conn, RowsetTreeDef rsTreeDefSB, SBFilterClause filterClause,
            string[] arrParamName, FieldType[] arrParamType, ref int iIndexParam) {
            string strWhereClause = "";

            // A composite clause joins its children's non-empty results with its own AND or OR. A
            // child that produces nothing is skipped without leaving a dangling operator, and a
            // composite where no child contributes yields an empty string.
            if (filterClause.IsComposite) {
                int iCount = 0;
                string strSubWhere;
                foreach (SBFilterClause childFilterClause in filterClause.ChildFilterClause) {
                    strSubWhere = BuildFilterClause(conn, rsTreeDefSB, childFilterClause, arrParamName, arrParamType, ref iIndexParam);
                    if (!String.IsNullOrEmpty(strSubWhere)) {
                        if (iCount != 0) {
                            strWhereClause += (filterClause.AndOr == FilterAndOr.And) ? " AND " : " OR ";
                        }
                        ++iCount;
                        strWhereClause += strSubWhere;
                    }
                }
                // Parentheses are added only when two or more children contributed, so a single
                // child keeps its text as is; e.g. children A and B under OR give (A OR B).
                if (iCount > 1) {
                    strWhereClause = "(" + strWhereClause + ")";
                }
            } else {
                // Only leaf clauses check that the two arrays have the same length; composite
                // clauses pass them to their children unchecked.
                if (arrParamName.Length != arrParamType.Length) {
                    throw new ArgumentException("arrParamType must have the same length as arrParamName");
                }

                // Names are decorated with the first node's connection if it has one, else with
                // the argument, else with the application's DataConnection.
                conn = rsTreeDefSB.Nodes[0].Connection ?? conn;
                conn = conn ?? rsTreeDefSB.Application.DataConnection;

                int iCount = 0;
                FilterOp[] filterOpArray = filterClause.FilterOpArray;
                // Field defs are taken by position, so the n-th operator applies to the n-th
                // field; a false blHasDef aborts the build with an ArgumentException.
                FieldDef[] fldDefArray = filterClause.GetFieldDefArray(rsTreeDefSB.Application, out bool blHasDef);
                if (!blHasDef) throw new ArgumentException("Unable to get the FieldDefs of the specifiedfilter clause", "filterClause");
                FilterAndOr andOr = filterClause.AndOr;

                string strColParam1, strColParam2;
                foreach (FilterOp filterOp in filterOpArray) {
                    FieldDef fldDef = fldDefArray[iCount++];
                    if (strWhereClause != "") {
                        strWhereClause += (andOr == FilterAndOr.And) ? " AND " : " OR ";
                    }
                    // Each condition starts with table.column, both as decorated by
                    // Util.DecorateWord, followed by a space before the operator.
                    strWhereClause += Util.DecorateWord(conn, fldDef.RowsetDef.TableName) + "." + Util.DecorateWord(conn, fldDef.ColPhysName) + " ";
                    switch (filterOp) {
                        case FilterOp.Equal:
                        case FilterOp.Different:
                        case FilterOp.Greater:
                        case FilterOp.GreaterOrEqual:
                        case FilterOp.Less:
                        case FilterOp.LessOrEqual:
                        case FilterOp.Between:
                        case FilterOp.Like:
                        case FilterOp.NotLike:
                            // Each operator that compares against a value takes the next slot,
                            // named "$P" plus the 1-based slot number and typed with the field's
                            // type. Between takes two consecutive slots, while IsNull and
                            // IsNotNull take none. E.g. with iIndexParam 2, an Equal gets $P3 and
                            // leaves the index at 3, and a following Between gets $P4 and $P5 and
                            // leaves it at 5.
                            strColParam1 = "$P" + (iIndexParam + 1);
                            arrParamType[iIndexParam] = fldDef.Type;
                            arrParamName[iIndexParam++] = strColParam1;
                            if (filterOp == FilterOp.Between) {
                                strColParam2 = "$P" + (iIndexParam + 1);
                                arrParamType[iIndexParam] = fldDef.Type;
                                arrParamName[iIndexParam++] = strColParam2;
                            } else {
                                strColParam2 = null;
                            }
                            break;
                        default:
                            strColParam1 = null;
                            strColParam2 = null;
                            break;
                    }

                    // The SQL placeholders carry a leading colon, e.g. "= :$P3" or "BETWEEN :$P4
                    // AND :$P5", while the names stored in arrParamName do not.
                    switch (filterOp) {
                        case FilterOp.Equal:
                            strWhereClause += "= :" + strColParam1;
                            break;
                        case FilterOp.Different:
                            strWhereClause += "<> :" + strColParam1;
                            break;
                        case FilterOp.Greater:
                            strWhereClause += "> :" + strColParam1;
                            break;
                        case FilterOp.GreaterOrEqual:
                            strWhereClause += ">= :" + strColParam1;
                            break;
                        case FilterOp.Less:
                            strWhereClause += "< :" + strColParam1;
                            break;
                        case FilterOp.LessOrEqual:
                            strWhereClause += "<= :" + strColParam1;
                            break;
                        case FilterOp.Between:
                            strWhereClause += "BETWEEN :" + strColParam1 + " AND :" + strColParam2;
                            break;
                        case FilterOp.IsNotNull:
                            strWhereClause += "IS NOT NULL";
                            break;
                        case FilterOp.IsNull:
                            strWhereClause += "IS NULL";
                            break;
                        case FilterOp.Like:
                            strWhereClause += "LIKE :" + strColParam1;
                            break;
                        case FilterOp.NotLike:
                            strWhereClause += "NOT LIKE :" + strColParam1;
                            break;
                    }
                }
                // A leaf with several operators is wrapped in parentheses so its own AND or OR
                // binds before any operator added by an enclosing composite; a single condition is
                // left bare.
                if (filterOpArray.Length > 1) {
                    strWhereClause = "(" + strWhereClause + ")";
                }
            }

            return strWhereClause;
        }

        /// <summary>
        /// Builds a complete WHERE clause whose parameter slots start at iStartIndex, and returns
        /// "WHERE ..." or an empty string when the clause yields no condition. iStartIndex is
        /// passed by value, so the caller's counter does not advance.
        /// </summary>
        public static String BuildFilterWhereClause(Connection conn, RowsetTreeDef rsTreeDefSB, SBFilterClause filterClause,
            String[] arrParamName, FieldType[] arrParamType, Int32 iStartIndex) {
            String strWhereClause = "";
            strWhereClause = BuildFilterClause(conn, rsTreeDefSB, filterClause, arrParamName, arrParamType, ref iStartIndex);
            if (!String.IsNullOrEmpty(strWhereClause)) {
                strWhereClause = "WHERE " + strWhereClause;
            }
            return strWhereClause;
        }

        /// <summary>
        /// Searches a node list and its subtrees depth-first, checking each parent before its
        /// children, for a rowset whose table name matches case-insensitively; returns the first
        /// match or null.
        /// </summary>
        public static RowsetTreeDefNode FindNodeUsingTableName(RowsetTreeDefNodes nodes, string strTableName) {
            RowsetTreeDefNode nodeFound = null;
            foreach (RowsetTreeDefNode node in nodes) {
                if (String.Compare(node.RowsetDef.TableName, strTableName, true) == 0) {
                    nodeFound = node;
                    break;
                }
                nodeFound = FindNodeUsingTableName(node.Nodes, strTableName);
                if (nodeFound != null) {
                    break;
                }
            }
            return nodeFound;
        }

        /// <summary>
        /// Finds the tree node that holds fldDef's rowset. It tries, in turn, the rowset name in
        /// the SB tree, then the rowset name in rsTreeDefTrans (skipped when that is null or the
        /// same tree), then the table name in the SB tree, then the table name in rsTreeDefTrans.
        /// Table-name lookup runs only when the rowset def has a non-empty table name; null comes
        /// back when every lookup fails.
        /// </summary>
        public static RowsetTreeDefNode FindNode(RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans, FieldDef fldDef) {
            RowsetTreeDefNode nodeFound;
            RowsetDef rsDef = fldDef.RowsetDef;
            string rsDefName = rsDef.Name;

            nodeFound = rsTreeDefSB.FindNode(rsDefName);
            if (nodeFound == null) {
                if (rsTreeDefTrans != null && rsTreeDefSB != rsTreeDefTrans) {
                    nodeFound = rsTreeDefTrans.FindNode(rsDefName);
                }

                string strTableName = rsDef.TableName;
                if (nodeFound == null && !String.IsNullOrEmpty(strTableName)) {
                    nodeFound = FindNodeUsingTableName(rsTreeDefSB.Nodes, strTableName);
                    if (nodeFound == null && rsTreeDefTrans != null) {
                        nodeFound = FindNodeUsingTableName(rsTreeDefTrans.Nodes, strTableName);
                    }
                }
            }

            return nodeFound;
        }

        /// <summary>
        /// Collects the distinct nodes referenced by the filter's fields, excluding the SB tree's
        /// first node, in order of first reference. An empty list means the filter touches only the
        /// first node, which lets BuildJoinCondition skip the EXISTS subquery. A field whose node
        /// cannot be found raises an exception instead of being ignored.
        /// </summary>
        public static List<RowsetTreeDefNode> FindSearchNodes(RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClause) {
            Application app;
            List<RowsetTreeDefNode> listSearchNode = new List<RowsetTreeDefNode>(16);

            app = rsTreeDefSB.Application;

            RowsetTreeDefNode nodeFound;
            RowsetTreeDefNode nodeFirst = rsTreeDefSB.Nodes[0];
            bool blHasDef;
            FieldDef[] fldDefArray = filterClause.GetFieldDefArray(app, out blHasDef);
            if (!blHasDef) {
                throw new ArgumentException("Unable to get the FieldDefs of the specifiedfilter clause", "filterClause");
            }
            foreach (FieldDef fldDef in fldDefArray) {
                nodeFound = FindNode(rsTreeDefSB, rsTreeDefTrans, fldDef);
                if (nodeFound == null) {
                    throw new Exception("Cannot find the node referenced by the field: " + fldDef.RowsetDef.Name + "." + fldDef.Name);
                } else if(nodeFound != nodeFirst && !listSearchNode.Contains(nodeFound)) {
                    listSearchNode.Add(nodeFound);
                }
            }

            return listSearchNode;
        }

        /// <summary>
        /// Returns the nodes that must be joined to reach nodeCurrent from the root, ordered from
        /// nearest the root down to nodeCurrent. A node is kept if it has a parent and is either
        /// nodeCurrent itself or an ancestor with IsPrimaryKeyBroken set. Other ancestors are
        /// passed over, and the root is never kept.
        /// </summary>
        public static List<RowsetTreeDefNode> GetJoinNodes(RowsetTreeDefNode nodeCurrent) {
            List<RowsetTreeDefNode> listJoinNode = new List<RowsetTreeDefNode>(16);

            // The walk stops when Parent is null or is not a RowsetTreeDefNode. E.g. for Root > A
            // > B > C with only B broken, the loop collects C and then B, and the reversal gives
            // B, C.
            for (RowsetTreeDefNode nodeParent = nodeCurrent; nodeParent != null; nodeParent = nodeParent.Parent as RowsetTreeDefNode) {
                if (nodeParent.Parent != null && (nodeParent == nodeCurrent || nodeParent.IsPrimaryKeyBroken)) {
                    listJoinNode.Add(nodeParent);
                }
            }
            if (listJoinNode.Count > 1) {
                listJoinNode.Reverse();
            }

            return listJoinNode;
        }

        /// <summary>
        /// Produces the condition that limits the first node's table by the filter. When the filter
        /// references other nodes, the result has the form " WHERE EXISTS (SELECT 1 FROM T T_Syn
        /// INNER JOIN ... WHERE T_Syn.pk = T.pk ...)", combined with the filter. This ties the
        /// subquery to the outer row through every primary-key column of the first rowset.
        /// Otherwise strFilterWhere is returned as is, possibly empty.
        /// </summary>
        public static String BuildJoinCondition(Connection conn, RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans, 
            String strFilterWhere, SBFilterClause filterClause) {
            String strCondition = "";
            RowsetTreeDefNode nodeFirst = rsTreeDefSB.Nodes[0];
            RowsetTreeDefNode nodePrevious;

            List<RowsetTreeDefNode> searchNodeList;
            List<RowsetTreeDefNode> joinNodeList;
            RowsetDef rsDefNodePrev;
            RowsetDef rsDefNodeCurrent;
            RowsetDef rsDefNodeFirst = nodeFirst.RowsetDef;

            conn = nodeFirst.Connection ?? conn;
            searchNodeList = FindSearchNodes(rsTreeDefSB, rsTreeDefTrans, filterClause);

            if(searchNodeList.Count > 0) {
                string strWhereInjoinClause;
                string strSubCondition;
                string strJoinCondition;
                string strRsFirstRsTableName = Util.DecorateWord(conn, rsDefNodeFirst.TableName);
                // Alias for the subquery's own copy of the first table, so its columns stay
                // distinct from the outer query's table of the same name.
                string strWhereClauseRsFirstSyn = strRsFirstRsTableName + "_Syn";

                string strColPrevious;
                strWhereInjoinClause = "";
                // Adds one equality per primary-key column of the first rowset, joined with AND;
                // e.g. keys ID and LINE on table T give "T_Syn.ID = T.ID AND T_Syn.LINE = T.LINE",
                // with names as decorated.
                foreach(FieldDef fldDef in rsDefNodeFirst.FieldDefs) {
                    if (fldDef.IsPrimaryKey) {
                        strColPrevious = Util.DecorateWord(conn, fldDef.ColPhysName);
                        if (strWhereInjoinClause != "") {
                            strWhereInjoinClause += " AND ";
                        }
                        strWhereInjoinClause += strWhereClauseRsFirstSyn + "." + strColPrevious + " = " +
                            strRsFirstRsTableName + "." + strColPrevious;
                    }
                }
                strSubCondition = String.Format("SELECT 1 FROM {0} {1}", strRsFirstRsTableName, strWhereClauseRsFirstSyn);
                strWhereInjoinClause = " WHERE " + strWhereInjoinClause;

                // Tracks joined tables by upper-cased name, so a table on the path of several
                // search nodes is joined only once, even when the names differ only in case.
                HashSet<string> hsetTableName = new HashSet<string>();
                string strRsTableName;
                foreach(RowsetTreeDefNode nodeTemp in searchNodeList) {
                    nodePrevious = nodeFirst;
                    joinNodeList = GetJoinNodes(nodeTemp);
                    foreach(RowsetTreeDefNode nodeCurrent in joinNodeList) {
                        strRsTableName = nodeCurrent.RowsetDef.TableName.ToUpper();
                        if(!hsetTableName.Contains(strRsTableName)) {
                            hsetTableName.Add(strRsTableName);
                            rsDefNodePrev = nodePrevious.RowsetDef;
                            rsDefNodeCurrent = nodeCurrent.RowsetDef;
                            // Decoration for this join uses the current node's connection or the
                            // application's DataConnection, and the reassignment stays in effect
                            // for later iterations.
                            conn = nodeCurrent.Connection ?? nodeCurrent.Application.DataConnection;
                            strJoinCondition = "";
                            // The join matches every primary-key column of the previous rowset to
                            // the current rowset's column that has the same logical name, found
                            // through GetColPhysName.
                            foreach (FieldDef fldDef in rsDefNodePrev.FieldDefs) {
                                if (fldDef.IsPrimaryKey) {
                                    if(strJoinCondition != "") {
                                        strJoinCondition += " AND ";
                                    }
                                    String strTableNamePrev = Util.DecorateWord(conn, rsDefNodePrev.TableName);
                                    // When the previous table is the first table, the alias is
                                    // used so the join hangs off the subquery's copy rather than
                                    // off the outer row.
                                    if (String.Compare(strTableNamePrev, strRsFirstRsTableName, true) == 0) {
                                        strTableNamePrev = strWhereClauseRsFirstSyn;
                                    }
                                    strJoinCondition += strTableNamePrev + "." + Util.DecorateWord(conn, fldDef.ColPhysName) + "=" +
                                        Util.DecorateWord(conn, rsDefNodeCurrent.TableName) + "." + 
                                        Util.DecorateWord(conn, rsDefNodeCurrent.GetColPhysName(fldDef.ColName));
                                }
                            }
                            strJoinCondition = "INNER JOIN " + Util.DecorateWord(conn, nodeCurrent.RowsetDef.TableName) + " ON " + strJoinCondition;
                            // Each INNER JOIN is folded into the subquery text through
                            // Application.Tool.SetSqlWhere, in chain order.
                            strSubCondition = rsTreeDefSB.Application.Tool.SetSqlWhere(strSubCondition, strJoinCondition);
                        }
                        // The previous node advances even when its table was already joined, so
                        // the next join links to the node just passed rather than back to the
                        // first node.
                        nodePrevious = nodeCurrent;
                    }
                }
                if (!String.IsNullOrEmpty(strFilterWhere)) {
                    strWhereInjoinClause = Util.MergeWhereClause(strFilterWhere, strWhereInjoinClause, Util.WhereMergeTypeE.And);
                }
                strCondition = " WHERE EXISTS (" + strSubCondition + " " + strWhereInjoinClause + ")";
            }
            // The plain filter WHERE is returned only when no search node exists; when the EXISTS
            // form was built, the filter is already inside it.
            if(String.IsNullOrEmpty(strCondition) && !String.IsNullOrEmpty(strFilterWhere)) {
                strCondition = strFilterWhere;
            }

            return strCondition;
        }

        /// <summary>
        /// Builds the complete SELECT for a filter read together with its aligned parameter arrays.
        /// Parameters from the root node's own WHERE come first, and the filter's follow at offset
        /// iPreParamCount, so its placeholders are numbered from iPreParamCount + 1. E.g. two root
        /// parameters and a filter with one Equal and one Between give arrays of length 5, with
        /// filter names $P3, $P4 and $P5. The filter's ParameterValueCount must equal the number of
        /// slots its operators fill.
        /// </summary>
        public static string BuildFilterSqlCommand(Connection conn, RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans,
            SBFilterClause filterClause, out string[] arrParamName, out FieldType[] arrParamType, out string[] arrParamValue) {
            String strSqlCmd;
            Application objApp = rsTreeDefSB.Application;

            if (conn == null) {
                conn = objApp.DataConnection;
            }

            Util.EnsureSqlCommandsBuilt(rsTreeDefSB);

            RowsetTreeDefNode nodeFirst = rsTreeDefSB.Nodes[0];
            int iPreParamCount, iAllParamCount;
            string[] arrPreParamName, arrPreParamValue;
            FieldType[] arrPreParamType;

            // The root node's own WHERE text, if any; BuildParamListForDirectField may rewrite it
            // through ref while extracting its parameter names, types and values.
            strSqlCmd = nodeFirst.GetSelectSqlWhere();
            if (String.IsNullOrEmpty(strSqlCmd)) {
                strSqlCmd = "";
                iPreParamCount = 0;
                arrPreParamName = null;
                arrPreParamType = null;
                arrPreParamValue = null;
            } else {
                Util.BuildParamListForDirectField(objApp, ref strSqlCmd, out arrPreParamName, out arrPreParamType, out arrPreParamValue);
                iPreParamCount = arrPreParamName.Length;
            }
            // The base select is taken with its WHERE cleared, so the only WHERE in the result is
            // the one assembled below.
            String strSqlCmdBase = rsTreeDefSB.Nodes[0].SelectSqlCommand;
            strSqlCmdBase = objApp.Tool.SetSqlWhere(strSqlCmdBase, "");
            iAllParamCount = iPreParamCount + filterClause.ParameterValueCount;
            arrParamName = new string[iAllParamCount];
            arrParamType = new FieldType[iAllParamCount];
            arrParamValue = new string[iAllParamCount];
            if (iPreParamCount != 0) {
                arrPreParamName.CopyTo(arrParamName, 0);
                arrPreParamType.CopyTo(arrParamType, 0);
                arrPreParamValue.CopyTo(arrParamValue, 0);
            }
            // Filter values are copied after the root values, and BuildFilterWhereClause writes
            // the matching names and types from the same starting index, which keeps the three
            // arrays aligned.
            filterClause.CopyParamValueTo(arrParamValue, iPreParamCount);
            // Get the where clause of the SQL command
            
            string strSqlCmdWhere = BuildFilterWhereClause(conn, rsTreeDefSB, filterClause, arrParamName, arrParamType, iPreParamCount);
            // BuildJoinCondition either returns the filter WHERE unchanged or embeds it in an
            // EXISTS subquery when the filter references other nodes.
            string strCondition = BuildJoinCondition(conn, rsTreeDefSB, rsTreeDefTrans, strSqlCmdWhere, filterClause);

            // Combine the WHERE clause from the root with the the global filter WHERE clause
            if (!String.IsNullOrEmpty(strSqlCmd)) {
                // The WHERE clause from the the root and the global filter WHERE
                strCondition = Util.MergeWhereClause(strSqlCmd, strCondition, Util.WhereMergeTypeE.And);
            }
            strSqlCmd = rsTreeDefSB.Application.Tool.SetSqlWhere(strSqlCmdBase, strCondition);

            return strSqlCmd;
        }

        /// <summary>
        /// Adds the global filter to a macro WHERE clause and appends the filter's parameters to
        /// the three lists. When filterClauseGlobal is null or its ParameterValueCount is zero, the
        /// macro text is returned unchanged and the lists are untouched. The filter's placeholders
        /// are numbered from $P1, however many entries the lists already hold.
        /// </summary>
        public static String AddGlobalFilterToMacroWHEREClause(Connection conn, RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans,
            String strMacroWhereClause, SBFilterClause filterClauseGlobal,
            List<string> listParamName, List<FieldType> listParamType, List<string> listParamValue) {
            String strGlobalFilterWhereFinal = "";
            string strGlobalFilterWhereClause;
            string strJoinCondition;
            string[] arrParamName;
            string[] arrParamValue;
            FieldType[] arrParamType;

            int iGlobalParamCount = (filterClauseGlobal == null) ? 0 : filterClauseGlobal.ParameterValueCount;
            if (iGlobalParamCount == 0) {
                strGlobalFilterWhereFinal = strMacroWhereClause;
            } else {
                arrParamValue = new string[iGlobalParamCount];
                filterClauseGlobal.CopyParamValueTo(arrParamValue, 0);
                // Values are added to their list before the names and types exist; the three lists
                // line up again once the names and types are appended below.
                listParamValue.AddRange(arrParamValue);
                arrParamName = new string[iGlobalParamCount];
                arrParamType = new FieldType[iGlobalParamCount];

                // Combine the WHERE clause of the global filter with the the macro WHERE clause
                strGlobalFilterWhereClause = BuildFilterWhereClause(conn, rsTreeDefSB, filterClauseGlobal, arrParamName, arrParamType, 0);
                // Gives the global filter the same EXISTS treatment as a filter read when it
                // references nodes beyond the first.
                strJoinCondition = BuildJoinCondition(conn, rsTreeDefSB, rsTreeDefTrans, strGlobalFilterWhereClause, filterClauseGlobal);
                // The join condition and the macro WHERE are merged with AND, so a row must
                // satisfy both.
                strGlobalFilterWhereFinal = Util.MergeWhereClause(strJoinCondition, strMacroWhereClause, Util.WhereMergeTypeE.And);
                listParamName.AddRange(arrParamName);
                listParamType.AddRange(arrParamType);
            }

            return strGlobalFilterWhereFinal;
        }

        /// <summary>
        /// Builds the complete SELECT for a macro read. The returned arrays hold the root
        /// parameters first, then the global filter's parameters, then one entry per macro
        /// argument. arrParamValue must hold one value per macro argument, in the order of
        /// macro.Arguments, or an ArgumentException is thrown.
        /// </summary>
        public static String BuildMacroSqlCommand(Connection conn, RowsetTreeDef rsTreeDefSB, RowsetTreeDef rsTreeDefTrans,
            SBFilterClause filterClauseGlobal, Macro macro, string[] arrParamValue,
            out string[] arrAllParamName, out FieldType[] arrAllParamType, out string[] arrAllParamValue) {
            String strSqlCmd;
            Application objApp = rsTreeDefSB.Application;

            if (conn == null) {
                conn = objApp.DataConnection;
            }

            Util.EnsureSqlCommandsBuilt(rsTreeDefSB);

            RowsetTreeDefNode nodeFirst = rsTreeDefSB.Nodes[0];

            String strSqlCmdBase = nodeFirst.SelectSqlCommand;
            // The base select has its WHERE cleared; the macro text is then set as the WHERE and
            // read back, so strWhereClauseMacro holds the macro's WHERE in the form GetSqlWhere
            // returns it.
            strSqlCmd = objApp.Tool.SetSqlWhere(strSqlCmdBase, "");
            
            string strWhereClauseMacro = macro.SqlCommand;
            strSqlCmd = objApp.Tool.SetSqlWhere(strSqlCmd, strWhereClauseMacro);
            strWhereClauseMacro = objApp.Tool.GetSqlWhere(strSqlCmd);

            String strWhereClauseNodeRoot = (nodeFirst == null) ? "" : nodeFirst.GetSelectSqlWhere(); // The directly added SQL command
            string[] arrPreParamNameValue;
            string[] arrParamValueLocal;
            FieldType[] arrPreParamType;
            List<FieldDef> listValueFieldDef = new List<FieldDef>();
            List<string> listParamName = new List<string>();
            List<FieldType> listParamType = new List<FieldType>();
            List<String> listParamValue = new List<String>();

            // Get the where clause got be directly added to the SB
            if (!String.IsNullOrEmpty(strWhereClauseNodeRoot)) {
                // Root parameters are added first, so their entries lead all three lists.
                Util.BuildParamListForDirectField(objApp, ref strWhereClauseNodeRoot, out arrPreParamNameValue, out arrPreParamType, out arrParamValueLocal);

                listParamName.AddRange(arrPreParamNameValue);
                listParamType.AddRange(arrPreParamType);
                listParamValue.AddRange(arrParamValueLocal);
            }

            // The global filter's parameters are appended after the root's, and the returned text
            // is the macro WHERE already ANDed with the global condition.
            strWhereClauseMacro = AddGlobalFilterToMacroWHEREClause(conn, rsTreeDefSB, rsTreeDefTrans, strWhereClauseMacro,
                filterClauseGlobal, listParamName,listParamType, listParamValue);

            // This merge uses WhereMergeTypeE.None, unlike the And merges used for the global
            // filter.
            strWhereClauseMacro = Util.MergeWhereClause(strWhereClauseNodeRoot, strWhereClauseMacro, Util.WhereMergeTypeE.None);


            // Each macro argument contributes its field def and its name. Since listParamName also
            // holds the root and global names, the whole list goes to ReplaceFieldParam along with
            // the argument field defs.
            foreach (MacroArg argMacro in macro.Arguments) {
                listValueFieldDef.Add(argMacro.FieldDef);
                listParamName.Add(argMacro.Name);
            }
            strWhereClauseMacro = Util.ReplaceFieldParam(objApp, strWhereClauseMacro, listValueFieldDef, listParamName);

            // The count is checked only after the WHERE text has been rewritten, but still before
            // the final WHERE is set into the command.
            if (arrParamValue.Length != listValueFieldDef.Count) {
                throw new ArgumentException("arrParamValue length must match the argument count");
            }

            strSqlCmd = objApp.Tool.SetSqlWhere(strSqlCmd, strWhereClauseMacro);
            // Argument types come from their field defs and values from arrParamValue in order, so
            // entry i in the argument part of each list refers to the same argument.
            foreach (FieldDef fldDef in listValueFieldDef) {
                listParamType.Add(fldDef.Type);
            }
            listParamValue.AddRange(arrParamValue);

            // Return the newly built arguments
            arrAllParamName = listParamName.ToArray();
            // The lists are copied to arrays, and their lengths match when each block above added
            // equal numbers of names, types and values.
            arrAllParamType = listParamType.ToArray();
            arrAllParamValue = listParamValue.ToArray();

            return strSqlCmd;
        }
    }
}
