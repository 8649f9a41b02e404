/*
 * Default ITransactionDataAccess that loads a rowset tree by primary key values and saves it with
 * a single commit or rollback. Both paths first make sure the tree's SQL commands are built.
 */
namespace DalteRia.Toolkit
{
    using DalteRia;

    public class DataAccessDefault : ITransactionDataAccess
    {
        #region ITransactionDataAccess Members

        public virtual void Dispose()
        {
        }

        public virtual int LoadTransactionData(RowsetTree rowsetTree, string[] arrKeyValues)
        {
            Util.EnsureSqlCommandsBuilt(rowsetTree);

            //load the data from the database.
            int retVal = rowsetTree.ReadFromDbUsingPrimaryKey(arrKeyValues, false);
            return (retVal);
        }

        /// <summary>
        /// Uses the root node's connection, falling back to the application's data connection. A
        /// nonzero status rolls back and copies the first application error into strDBErrMessage;
        /// zero commits. bAllLines chooses between updating the whole tree and updating only the
        /// current line.
        /// </summary>
        public virtual int SaveTransactionData(RowsetTree rowsetTree, bool bAllLines, out string strDBErrMessage)
        {
            Util.EnsureSqlCommandsBuilt(rowsetTree);

            strDBErrMessage = "";

            //update the data in the database.
            int retVal = bAllLines ? rowsetTree.UpdateToDb(false) : rowsetTree.UpdateLineToDb(false);
            Connection conn = rowsetTree.RootRowset.Node.Connection ??
                rowsetTree.Application.DataConnection; ;
            if (retVal != 0)
            {
                Errors errs = rowsetTree.Application.Errors;
                if (errs.Count != 0)
                    strDBErrMessage = errs[0].Msg;

                //To close open cursors.
                conn.Rollback();
            }
            else
            {
                conn.Commit();
            }

            return (retVal);
        }

        /// <summary>
        /// Saves only the current line.
        /// </summary>
        public virtual int SaveTransactionData(RowsetTree rowsetTree, out string strDBErrMessage)
        {
            return (SaveTransactionData(rowsetTree, false, out strDBErrMessage));
        }
        #endregion
    }
}
