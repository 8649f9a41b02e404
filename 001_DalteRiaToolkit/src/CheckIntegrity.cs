using System;
using System.Collections;

namespace DalteRia.Toolkit
{
    /// <summary>
    /// Class Helper to check SQL integrity 
    /// </summary>
    /// 
    public class CheckIntegrity
    {
        /// <summary>
        /// All statements run on this connection; other connections are never used.
        /// </summary>
        public CheckIntegrity(Connection connection)
        {
            m_connection = connection;
        }

        // support method
        public FieldDef FindFldUsingCol(FieldDefs fldDefs, string strColName)
        {
            FieldDef fldDefFound = null;

            foreach (FieldDef fldDef in fldDefs)
            {
                // The comparison is exact and case-sensitive; callers pass upper-case column
                // names.
                if (fldDef.ColName == strColName)
                {
                    fldDefFound = fldDef;
                    break;
                }
            }

            return fldDefFound;
        }

        // support method
        protected virtual string BuildSqlCmd(string strTableName, string strWhereClause, string[] arrRetColList)
        {
            string strSqlCmd;
            string strColsToRetrieve = String.Join(",", arrRetColList);

            // For example the table T, the where clause A=1 and the columns A,B give "SELECT
            // DISTINCT A,B FROM T WHERE A=1 ORDER BY A,B".
            strSqlCmd = String.Format("SELECT DISTINCT {0} FROM {1} WHERE {2} ORDER BY {0}",
                strColsToRetrieve, strTableName, strWhereClause);

            return strSqlCmd;
        }

        // support method
        protected virtual string BuildReferencedBySqlCmd(Rowset rowset,
            string strTableName, string[] arrPKColList, FieldDef[] arrPKFldDefList, string[] arrRetColList)
        {
            // Field definitions given by the caller are matched to PK columns by position, so the
            // two arrays must have the same length.
            if ((arrPKFldDefList != null) && (arrPKFldDefList.Length != arrPKColList.Length))
            {
                throw new ApplicationException("IsReferencedBy : The primary keys list doesn't fit with the foreign primary keys list");
            }

            string strSqlCmd, strColsToRetrieve, strWhereClause;
            int nNbTrack = 0;

            strWhereClause = "";
            foreach (string strCol in arrPKColList)
            {
                // Without a field list, each column is matched by its upper-cased name to a field
                // of the rowset.
                FieldDef fldDef = ((arrPKFldDefList != null) ? arrPKFldDefList[nNbTrack++] : FindFldUsingCol(rowset.RowsetDef.FieldDefs, strCol.ToUpper()));

                if (fldDef == null)
                {
                    throw new ApplicationException(String.Format("IsReferencedBy : Cannot match a field from RowsetDef '{0}' with the Column : '{1}'",
                        rowset.RowsetDef.Name, strCol));
                }

                if (strWhereClause != String.Empty)
                {
                    strWhereClause += " AND ";
                }

                // Each PK column is bound to a rowset parameter; for example CODE=:EMP.CODE, and
                // terms are joined with AND.
                strWhereClause += strCol + "=:" + fldDef.RowsetDef.Name + "." + fldDef.Name;
            }

            strSqlCmd = BuildSqlCmd(strTableName, strWhereClause, arrRetColList);
            return strSqlCmd;
        }

        // Support method
        protected virtual bool IsIsReferencedByExec(string strSqlCmd, string[] arrRetColList, out string[][] arrReferencedBy)
        {
            arrReferencedBy = null;

            SqlCursor cursor;

            // A nonzero return value means the statement failed; it is reported as an exception,
            // not as false.
            if (m_connection.Execute(strSqlCmd, SqlOptimization.None, out cursor) != 0)
            {
                throw new ApplicationException("CheckIntegrityUI - IsReferencedBy : Unable to execute SQL Command, check your parameters");
            }

            using (cursor)
            {
                ArrayList alReferecedByValues = new ArrayList();
                int nColCount = arrRetColList.Length;

                while (cursor.Fetch() == 0)
                {
                    // Each row becomes a string array in the order of arrRetColList; only as many
                    // columns are read as that list holds.
                    string[] data = new string[nColCount];

                    for (int nCol = 0; nCol < nColCount; nCol++)
                    {
                        data[nCol] = cursor.GetColumnValue(nCol);
                    }
                    alReferecedByValues.Add(data);
                }

                // When nothing is found, arrReferencedBy stays null, not an empty array, and the
                // result is false.
                if (alReferecedByValues.Count != 0)
                {
                    arrReferencedBy = new string[alReferecedByValues.Count][];
                    alReferecedByValues.CopyTo(arrReferencedBy);
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// To check integrity for saving a CRecord with a CodePP field
        /// </summary>    
        /// <param name="strTableName">Foreign table name</param>
        /// <param name="strWhereClause">SQL Where Clause</param>
        /// <param name="arrRetColList">Array of columns to retrieve</param> 
        /// <param name="arrReferencedBy">Empty array if IsReferencedBy is OK, otherwise array of ReferencedBy columns</param> 
        /// <returns>true/false if integrity check fails</returns>
        public virtual bool IsReferencedBy(string strTableName, string strWhereClause, string[] arrRetColList,
            out string[][] arrReferencedBy)
        {
            // The where clause is used as given and put straight into the statement.
            string strSqlCmd = BuildSqlCmd(strTableName, strWhereClause, arrRetColList);
            bool bReferecedByFound = IsIsReferencedByExec(strSqlCmd, arrRetColList, out arrReferencedBy);

            return bReferecedByFound; 
        }

        /// <summary>
        /// To check integrity of the column pk
        /// </summary>    
        /// <param name="strTableName">Foreign table name</param>
        /// <param name="arrRetColList">Array of columns to retrieve</param> 
        /// <param name="arrPKColList">Array of columns PKs</param> 
        /// <param name="arrPKFldDefList">Array of FieldDefs PKs</param> 
        /// <param name="arrReferencedBy">Empty array if IsReferencedBy is OK, otherwise array of ReferencedBy columns</param> 
        /// <returns>true/false if IsReferencedBy fails</returns>
        public virtual bool IsReferencedBy(Rowset rowset, string strTableName, string[] arrPKColList, 
            FieldDef[] arrPKFldDefList, string[] arrRetColList, out string[][] arrReferencedBy)
        {
            string strSqlCmd = BuildReferencedBySqlCmd(rowset, strTableName, arrPKColList, arrPKFldDefList, arrRetColList);
            bool bReferecedByFound = IsIsReferencedByExec(strSqlCmd, arrRetColList, out arrReferencedBy);

            return bReferecedByFound; 
        }

        /// <summary>
        /// To check integrity of the column pk (search field defs in rowset)
        /// </summary>    
        /// <param name="strTableName">Foreign table name</param>
        /// <param name="arrRetColList">Array of columns to retrieve</param> 
        /// <param name="arrPKColList">Array of columns PKs</param> 
        /// <param name="arrReferencedBy">Empty array if IsReferencedBy is OK, otherwise array of ReferencedBy columns</param> 
        /// <returns>true/false if IsReferencedBy fails</returns>
        public virtual bool IsReferencedBy(Rowset rowset, string strTableName, string[] arrPKColList, 
            string[] arrRetColList, out string[][] arrReferencedBy)
        {
           return IsReferencedBy(rowset, strTableName, arrPKColList, null, arrRetColList, out arrReferencedBy);
        }

        // support method
        protected virtual string BuildIsItemExistSqlCmd(Rowset rowset, string strFKTableName, string[] arrFKTablePK,
            FieldDef[] arrFldDefToCheck, string strUserWhereClause)
        {
            // PK columns and fields are paired by position; lists of different length are refused.
            if (arrFKTablePK.Length != arrFldDefToCheck.Length)
            {
                throw new ApplicationException("IsItemExist : The primary keys list doesn't fit with the foreign primary keys list");
            }

            string strWhereClause = "";
            int nTrack = 0;

            foreach (string strCol in arrFKTablePK)
            {
                FieldDef fldDef = arrFldDefToCheck[nTrack++];

                if (strWhereClause != String.Empty)
                {
                    strWhereClause += " AND ";
                }

                strWhereClause += strCol + "=:" + fldDef.RowsetDef.Name + "." + fldDef.Name; 
            }

            if ((strUserWhereClause != null) && (strUserWhereClause != String.Empty))
            {
                // The user clause is added after one space with no AND, so it must start with its
                // own connector.
                strWhereClause += " " + strUserWhereClause;
            }

            // FOR UPDATE locks the matching rows on the connection.
            string strSqlCmd = String.Format("SELECT {0} FROM {1} WHERE {2} FOR UPDATE",
                    String.Join(",", arrFKTablePK), strFKTableName,
                    strWhereClause);

            return strSqlCmd;
        }

        // support method
        private void AddPKToArray(ArrayList arr, RowsetTreeDefNode node, RowsetDef rowsetDef)
        {
            // The parents are handled first, so PK fields are listed from the root down to this
            // rowset, in the same order as the column names IsPKExist builds.
            if (node != null)
            {
                // loop for each parent
                node = node.Parent as RowsetTreeDefNode;

                if (node != null)
                    AddPKToArray(arr, node, node.RowsetDef);
            }

            // Add the current PK
            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
            {
                if (fldDef.IsPrimaryKey)
                    arr.Add(fldDef);
            }
        }

        /// <summary>
        /// To check integrity at the save of a Rowset/Record
        /// </summary>    
        /// <param name="strFKTableName">Foreign table name</param>
        /// <param name="arrFKTablePK">Foreign table primary key names</param>
        /// <param name="arrFldDefToCheck">Fielddef to check</param>
        /// <param name="strUserWhereClause">User Where Clause. Be carefull :
        /// don't use any Rowset Blind parameter !</param>
        /// <returns>true/false if IsItemExist fails</returns>
        public virtual bool IsItemExist(Rowset rowset, string strFKTableName, string[] arrFKTablePK,
            FieldDef[] arrFldDefToCheck, string strUserWhereClause)
        {
            bool bItemExist = false;

            // Without fields, the full PK chain of the rowset and its parents is used, and
            // arrFKTablePK must list the same number of columns in the same order.
            if (arrFldDefToCheck == null)
            {
                ArrayList alFullPK = new ArrayList();

                // Compute fulll PK list
                AddPKToArray(alFullPK, rowset.Node, rowset.RowsetDef);
                arrFldDefToCheck = new FieldDef[alFullPK.Count];
                alFullPK.CopyTo(arrFldDefToCheck);
            }

            string strSqlCmd = BuildIsItemExistSqlCmd(rowset, strFKTableName, arrFKTablePK,
                arrFldDefToCheck, strUserWhereClause);

            // Create SqlCursor, Execute and Fetch
            SqlCursor sqlCursor;

            if (m_connection.Execute(strSqlCmd, SqlOptimization.None, out sqlCursor) != 0)
            {
                throw new ApplicationException("IsItemExist : Unable to execute SQL Command, check your parameters");
            }

            using (sqlCursor)
            {
                // Every row is fetched to drain the cursor; one row is enough to give true.
                while (sqlCursor.Fetch() == 0)
                {
                    bItemExist = true;
                }
            }
            return bItemExist;
        }

        /// <summary>
        /// To check integrity at the save of a Rowset/Record.
        /// Check all FieldDefs PK field from Rowset and Parent(s)
        /// </summary>    
        /// <param name="strFKTableName">Foreign table name</param>
        /// <param name="arrFKTablePK">Foreign table primary key names</param>
        /// <param name="arrFldDefToCheck">Fielddef to check</param>
        /// <returns>true/false if IsItemExist fails</returns>
        public virtual bool IsItemExist(Rowset rowset, string strFKTableName, string[] arrFKTablePK,
            FieldDef[] arrFldDefToCheck)
        {
            return IsItemExist(rowset, strFKTableName, arrFKTablePK, arrFldDefToCheck, null);
        }

        /// <summary>
        /// To check integrity at the save of a Rowset/Record
        /// </summary>    
        /// <param name="strFKTableName">Foreign table name</param>
        /// <param name="arrFKTablePK">Foreign table primary key names</param>
        /// <param name="strUserWhereClause">User Where Clause. Be carefull :
        /// don't use any Rowset Blind parameter !</param>
        /// <returns>true/false if IsItemExist fails</returns>
        public virtual bool IsItemExist(Rowset rowset, string strFKTableName, string[] arrFKTablePK, 
            string strUserWhereClause)
        {
            return IsItemExist(rowset, strFKTableName, arrFKTablePK, null, strUserWhereClause);
        }

        /// <summary>
        /// To check integrity at the save of a Rowset/Record
        /// </summary>    
        /// <param name="strFKTableName">Foreign table name</param>
        /// <param name="arrFKTablePK">Foreign table primary key names</param>
        /// <returns>true/false if IsItemExist fails</returns>
        public virtual bool IsItemExist(Rowset rowset, string strFKTableName, string[] arrFKTablePK)
        {
            return IsItemExist(rowset, strFKTableName, arrFKTablePK, null, null);
        }

        /// <summary>
        /// To check integrity at the save of a record saving a GLPP field
        /// </summary>    
        public virtual bool IsPKExist(Rowset rowset)
        {
            // Checks whether the rowset's own table already has a row with this full PK, using the
            // PK column names down the parent chain.
            ArrayList alFullPK = new ArrayList();

            // Compute fulll PK list
            AddPKToArray(alFullPK, rowset.Node, rowset.RowsetDef);
            string[] arrFldPKNames = new string[alFullPK.Count];

            int i = 0;
            foreach (FieldDef sqlFieldDef in alFullPK) arrFldPKNames[i++] = sqlFieldDef.ColName;

            bool bIsPkExist = IsItemExist(rowset, rowset.RowsetDef.TableName, arrFldPKNames);

            return bIsPkExist;
        }

        #region Members
        private Connection m_connection;
        #endregion
    }
}
