/*
 * Detects rows changed in the database by someone else before a rowset tree is saved. It
 * subscribes to the application's DbBeforeUpdRowsetTree event. For the watched tree it walks the
 * rowsets down to the watched node, and for each modified line there it re-reads the row's update
 * date stamp with SELECT ... FOR UPDATE and compares it with the value in memory. On the first
 * mismatch it stops the update, rolls back the connection and raises DataChanged. Dispose removes
 * the event subscription.
 */
namespace DalteRia.Toolkit
{
    using System;
    using DalteRia;

    public class DataChangedDetector : IDisposable
    {
        #region Member Variables and Properties

        private Connection      m_conn;
        private RowsetTree      m_rowsetTree;
        private RowsetTreeDefNode     m_node;
        private string          m_strReadForUpdate;
        private FieldDef        m_fldDefLastUpdate;

        public event DbBeforeUpdRowsetTreeEventHandler DataChanged;

        /// <summary>
        /// A null node means the root node of the tree definition, which requires a non-null
        /// rowsetTree. The connection is the given one, else the node's, else the application's
        /// data connection. The first field definition with automatic date stamping at update is
        /// used; if there is none, the constructor throws.
        /// </summary>
        public DataChangedDetector(RowsetTree rowsetTree, RowsetTreeDefNode node, Connection conn)
        {
            if (node == null)
                node = rowsetTree.RowsetTreeDef.Nodes[0];
            m_node = node;
            if (m_node == null)
                throw new ApplicationException("The rowset tree " + rowsetTree.RowsetTreeDef.Name + " must have a root node.");
            m_conn = conn == null ? (m_node.Connection ?? m_node.Application.DataConnection) : conn;

            RowsetTree = rowsetTree;
            m_fldDefLastUpdate = null;
            foreach (FieldDef fldDef in m_node.RowsetDef.FieldDefs)
            {
                if ((fldDef.Options & FieldDefOptE.DateStampingAtUpdate) != 0)
                {
                    m_fldDefLastUpdate = fldDef;
                    break;
                }
            }
            if (m_fldDefLastUpdate == null)
                throw new ApplicationException("The rowset " + m_node.RowsetDef.Name + " must contains a field definition with automatic date stamping at update");

            // Built once, from the stamp column and the node's primary key where clause.
            m_strReadForUpdate =
                "SELECT " + m_fldDefLastUpdate.ColPhysName + " FROM " + m_node.RowsetDef.TableName + " " +
                 Util.BuildPKWhereClause(m_node, true) + " FOR UPDATE";

            // Through this subscription the application keeps the detector reachable until Dispose
            // removes it.
            m_node.Application.DbBeforeUpdRowsetTree += new DbBeforeUpdRowsetTreeEventHandler(this.Application_DbBeforeUpdRowsetTree);
        }

        /// <summary>
        /// A node must be given here, since there is no tree to take the root from; RowsetTree can
        /// be set later.
        /// </summary>
        public DataChangedDetector(RowsetTreeDefNode node, Connection conn) :
            this(null, node, conn)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A second call does nothing because m_node has been cleared.
        /// </summary>
        public void Dispose()
        {
            if (m_node != null)
            {
                m_node.Application.DbBeforeUpdRowsetTree -= new DbBeforeUpdRowsetTreeEventHandler(this.Application_DbBeforeUpdRowsetTree);
                m_node = null;
            }
            this.m_rowsetTree = null;
        }

        #endregion

        public RowsetTree RowsetTree
        {
            get
            {
                return m_rowsetTree;
            }
            set
            {
                // Only a tree built from the same definition as the watched node is accepted. Null
                // is allowed.
                if (value != null && (value.RowsetTreeDef != m_node.RowsetTreeDef))
                    throw new ApplicationException("The node " + m_node.RowsetDef.Name + " is not attached to the rowset tree " + value.RowsetTreeDef.Name);
                m_rowsetTree = value;
            }
        }
        public RowsetTreeDefNode Node
        {
            get
            {
                return m_node;
            }
        }

        /// <summary>
        /// CheckActiveLine reads column 0 of the result, so a replacement command must return the
        /// stamp as its first column.
        /// </summary>
        public string ReadForUpdateSqlCmd
        {
            get
            {
                return m_strReadForUpdate;
            }
            set
            {
                m_strReadForUpdate = value;
            }
        }

        protected virtual void OnDataChanged(RowsetTreeEventArgs e)
        {
            if (DataChanged != null)  // If there are listeners
                DataChanged(this, e);  // Call every listener delegate
        }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Compares the current line's stamp with the stored one and returns false when they
        /// differ. It throws when the in-memory stamp is null, the command cannot be opened or run,
        /// the row no longer exists, or the stored stamp is empty.
        /// </summary>
        private bool CheckActiveLine(Rowset rowset)
        {
            bool bRetVal = true;

            Field fld = rowset.Fields[m_fldDefLastUpdate.Name];
            if (fld.IsNull())
            {
                throw new ApplicationException("The automatic date stamping field is null");
            }

            DateTime? dtNewValue = fld.GetValueAsDateTime(rowset.CurrentLine);

            SqlCommand sqlCmd = m_conn.SqlCommands.Open(m_strReadForUpdate, SqlOptimization.SQL_NO_OPTIMIZE);
            if (sqlCmd == null)
                throw new ApplicationException(m_conn.ErrorMessage);
            try
            {
                SqlCursor sqlCursor;
                if (sqlCmd.Execute(out sqlCursor) != 0)
                    throw new ApplicationException(m_conn.ErrorMessage);
                try
                {
                    int iStatus;
                    iStatus = sqlCursor.Fetch();
                    if (iStatus != 0)
                    {
                        throw new ApplicationException("The record doesn't exist anymore");
                    }
                    string strValue = sqlCursor.GetColumnValue(0);
                    // An empty column value is treated as a null stamp.
                    if (strValue == string.Empty)
                    {
                        throw new ApplicationException("The automatic date stamping field is null");
                    }
                    DateTime? dt = FieldDef.ConvertValueToDateTime(strValue, m_fldDefLastUpdate.Type, m_fldDefLastUpdate.MaxSize);
                    if (dtNewValue != dt)
                    {
                        bRetVal = false;
                    }
                }
                finally
                {
                    // The cursor and the command are disposed in finally blocks, so they are
                    // released even when a check throws.
                    sqlCursor.Dispose();
                }
            }
            finally
            {
                sqlCmd.Dispose();
            }

            return bRetVal;
        }


        /// <summary>
        /// Returns false on the first mismatch and stops both loops. On the watched node's rowset
        /// only Modified lines are checked. Above that node, each Available or Modified line is
        /// selected so its child rowsets can be fetched, and the walk recurses into them. Lines in
        /// other states and rowsets below the watched node are not visited.
        /// </summary>
        private bool RecursiveCheck(Rowset rowset)
        {
            bool bRetVal = true;
            int iLine;
            int iNbLine = rowset.LineCount;

            if (rowset.Node == m_node)
            {
                for (iLine = 0; iLine < iNbLine && bRetVal; iLine++)
                {
                    if (rowset.ThisLineState(iLine) == LineState.Modified)
                    {
                        // Selecting the line makes it current, which is the line CheckActiveLine
                        // reads.
                        rowset.SelectLine(iLine, false, false);
                        bRetVal = this.CheckActiveLine(rowset);
                    }
                }
            }
            else
            {
                for (iLine = 0; iLine < iNbLine && bRetVal; iLine++)
                {
                    if (rowset.ThisLineState(iLine) == LineState.Available ||
                        rowset.ThisLineState(iLine) == LineState.Modified)
                    {
                        rowset.SelectLine(iLine, false, false);
                        Rowset Child;
                        int iChild, iNbChild = rowset.ChildRowsets.Count;
                        for (iChild = 0; iChild < iNbChild && bRetVal; iChild++)
                        {
                            Child = rowset.GetChild(iChild, false, false);
                            if (Child != null)
                            {
                                Child.Select(false, false);
                                bRetVal = this.RecursiveCheck(Child);
                            }
                        }
                    }
                }
            }
            return bRetVal;
        }


        /// <summary>
        /// Ignores updates of other trees. The root's line position is saved and restored in
        /// finally because the check selects lines; an exception from CheckActiveLine still
        /// propagates after the restore. On a mismatch the event state tells the caller to stop
        /// with an invalid value, and the rollback ends the transaction that holds the FOR UPDATE
        /// row locks.
        /// </summary>
        private void Application_DbBeforeUpdRowsetTree(
            object sender, RowsetTreeEventArgs e)
        {
            if (e.RowsetTree == m_rowsetTree)
            {
                Rowset rootRowset = m_rowsetTree.RootRowset;
                rootRowset.SaveLinePos();
                try
                {
                    if (!this.RecursiveCheck(m_rowsetTree.RootRowset))
                    {
                        e.EventState = EventState.AddToChild |
                            EventState.ImmediateStop |
                            EventState.InvalidValue;
                        m_conn.Rollback();
                        this.OnDataChanged(e);
                    }
                }
                finally
                {
                    rootRowset.RestoreLinePos(true);
                }
            }
        }
        #endregion
    }
}
