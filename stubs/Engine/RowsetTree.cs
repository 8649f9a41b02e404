// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// A rowset tree: the rowsets of a rowset tree definition, read from and written to the database.
// A child node's table holds the key columns of its father (and of the father's ancestors, unless the
// node's primary key is broken), under the father's column names: children are read by those
// columns, and new child rows get them. Delayed nodes are read when a line's child is asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DalteRia
{
    public class RowsetTree
    {
        public RowsetTree(RowsetTreeDef rowsetTreeDef)
        {
            RowsetTreeDef = rowsetTreeDef;
            RowsetTreeDefNode root = rowsetTreeDef.Nodes[0];
            RootRowset = new Rowset(root.RowsetDef, this, root, null, null);
            if (root.RowsetDef.ActiveRowset == null)
                RootRowset.Select(false, false);
        }

        public Application Application { get { return RowsetTreeDef.Application; } }
        public RowsetTreeDef RowsetTreeDef { get; private set; }
        public Rowset RootRowset { get; private set; }

        public void Empty() { RootRowset.Empty(); }

        /// <summary>Reads the root rowset with its node's select and WHERE (whose :Rowset.Field
        /// parameters take the active fields' values), then the children; 0 or an error code.</summary>
        public int ReadFromDb(bool bAppend)
        {
            return ReadRoot(null, null, bAppend);
        }

        /// <summary>Reads the root line whose primary key fields have these values.</summary>
        public int ReadFromDbUsingPrimaryKey(string[] arrKeyValues, bool bAppend)
        {
            FieldDef[] arrKeys = RootRowset.RowsetDef.KeyFieldDefs.ToArray();
            if (arrKeyValues == null || arrKeyValues.Length != arrKeys.Length)
                throw new ParamException("The key needs " + arrKeys.Length + " values", 0, arrKeyValues == null ? 0 : arrKeyValues.Length, 0, "arrKeyValues");
            RowsetTreeDefNode node = RootRowset.Node;
            string strWhere = "WHERE " + string.Join(" AND ", arrKeys.Select((f, i) => node.Decorate(f.ColPhysName) + " = :$K" + i));
            return ReadRoot(strWhere, arrKeyValues, bAppend);
        }

        /// <summary>Fetches the cursor's rows as root lines (all of them, or one), each with its
        /// children; ErrorCode.NO_DATA_FOUND once the cursor is at its end, else 0.</summary>
        public int FetchLinesFromDb(SqlCursor cursor, bool bAllLines, bool bAppend)
        {
            if (!bAppend)
                RootRowset.EmptyQuiet();
            int iResult = FetchLines(RootRowset, null, cursor, bAllLines);
            if (RootRowset.CurrentLine == -1 && RootRowset.LineCount != 0)
                RootRowset.SelectLine(0, false, true);
            RootRowset.OnLinesReset();
            return iResult;
        }

        /// <summary>Writes the tree's changes to the database: deleted lines (with their children),
        /// new and modified lines, after DbBeforeUpdRowsetTree and the lines' validation. The lines
        /// become unchanged only when every statement succeeded; bCommit then commits.</summary>
        public int UpdateToDb(bool bCommit) { return Update(false, bCommit); }

        /// <summary>As UpdateToDb, for the current line of the root rowset and its children.</summary>
        public int UpdateLineToDb(bool bCommit) { return Update(true, bCommit); }

        private int ReadRoot(string strWhere, string[] arrKeyValues, bool bAppend)
        {
            RowsetTreeDefNode node = RootRowset.Node;
            RowsetTreeDef.BuildSqlCommand(false);
            string strSql = Application.Tool.SetSqlWhere(node.SelectSqlCommand, MergeWhere(node.GetSelectSqlWhere(), strWhere));
            SqlCursor cursor;
            int iResult = Execute(node, strSql, arrKeyValues, out cursor);
            if (iResult != 0)
                return iResult;
            using (cursor)
                iResult = FetchLinesFromDb(cursor, true, bAppend);
            return iResult == (int)ErrorCode.NO_DATA_FOUND ? 0 : iResult;
        }

        internal void ReadChild(Rowset rs, Line line, int iChild)
        {
            Rowset child = rs.ChildOf(line, iChild);
            child.EmptyQuiet();
            RowsetTreeDefNode node = child.Node;
            List<KeyValuePair<RowsetTreeDefNode, FieldDef>> listKey = node.InheritedKey;
            string strWhere = listKey.Count == 0 ? null :
                "WHERE " + string.Join(" AND ", listKey.Select((k, i) => node.Decorate(k.Value.ColPhysName) + " = :$K" + i));
            string[] arrValues = listKey.Select(k => AncestorValue(child, k.Key, k.Value)).ToArray();
            string strSql = Application.Tool.SetSqlWhere(node.SelectSqlCommand, MergeWhere(node.GetSelectSqlWhere(), strWhere));
            SqlCursor cursor;
            if (Execute(node, strSql, arrValues, out cursor) != 0)
                throw new OtherErrException(node.DataConnection.ErrorMessage, (int)ErrorCode.NO_DATA_FOUND, 0);
            using (cursor)
                FetchLines(child, null, cursor, true);
            if (child.LineCount != 0)
                child.SelectLine(0, false, false);
            child.OnLinesReset();
        }

        private int FetchLines(Rowset rs, Line fatherLine, SqlCursor cursor, bool bAllLines)
        {
            FieldDefs fldDefs = rs.RowsetDef.FieldDefs;
            int[] arrFieldOfCol = Enumerable.Range(0, cursor.ColumnCount)
                .Select(c => fldDefs.m_list.FindIndex(f => f.IsDatabaseLinked && Repository.SameName(f.ColPhysName, cursor.GetColumnName(c)))).ToArray();
            while (cursor.Fetch() == 0)
            {
                Line line = new Line(rs);
                for (int c = 0; c < arrFieldOfCol.Length; c++)
                {
                    if (arrFieldOfCol[c] != -1)
                        line.Values[arrFieldOfCol[c]] = cursor.GetColumnValue(c);
                }
                line.State = LineState.sdLineOld;
                line.InDb = true;
                line.DbKey = line.KeyValues(rs.RowsetDef);
                rs.m_lines.Add(line);
                for (int i = 0; i < line.Children.Length; i++)
                {
                    if (rs.Node.Nodes[i].DelayReading)
                        line.Unread[i] = true;
                    else
                        ReadChild(rs, line, i);
                }
                if (!bAllLines)
                    return 0;
            }
            return (int)ErrorCode.NO_DATA_FOUND;
        }

        private int Execute(RowsetTreeDefNode node, string strSql, string[] arrKeyValues, out SqlCursor cursor)
        {
            Connection conn = node.DataConnection;
            cursor = null;
            SqlCommand cmd = conn.SqlCommands.Open(strSql, SqlOptimization.None);
            int iResult = (int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER;
            if (cmd != null)
            {
                for (int i = 0; arrKeyValues != null && i < arrKeyValues.Length; i++)
                    cmd.SetParameterValue("$K" + i, arrKeyValues[i], FieldType.VarChar);
                iResult = cmd.Execute(out cursor);
            }
            if (iResult != 0)
                Application.Errors.Add(iResult, ErrorLevel.Error, conn.ErrorMessage, "RowsetTree.ReadFromDb", ObjType.RowsetTree, RowsetTreeDef);
            return iResult;
        }

        private static string MergeWhere(string strFirst, string strSecond)
        {
            string[] arrParts = new[] { strFirst, strSecond }
                .Select(s => (s ?? "").Trim())
                .Select(s => s.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase) && (s.Length == 5 || char.IsWhiteSpace(s[5])) ? s.Substring(5).Trim() : s)
                .Where(s => s.Length != 0).ToArray();
            if (arrParts.Length == 0)
                return string.Empty;
            return arrParts.Length == 1 ? "WHERE " + arrParts[0] : "WHERE (" + arrParts[0] + ") AND (" + arrParts[1] + ")";
        }

        /// <summary>The value of a key field of the ancestor line (of the given node) of a rowset.</summary>
        private static string AncestorValue(Rowset rs, RowsetTreeDefNode node, FieldDef fldDef)
        {
            for (; rs.FatherRowset != null; rs = rs.FatherRowset)
            {
                if (rs.FatherRowset.Node == node)
                    return rs.m_fatherLine.Values[fldDef.Index];
            }
            throw new OtherErrException("No line of " + node.Name + " above " + rs.RowsetDef.Name, 0, 0);
        }

        private class Change
        {
            public Rowset Rowset;
            public Line Line;
            public string[] NewValues;
            public bool Removed;
        }

        private int Update(bool bCurrentLineOnly, bool bCommit)
        {
            Application app = Application;
            RowsetTreeEventArgs e = new RowsetTreeEventArgs(this, EventState.CONTINUE, RootRowset.CurrentLine);
            app.OnDbBeforeUpdRowsetTree(e);
            if ((e.EventState & (EventState.Error | EventState.ImmediateStop | EventState.InvalidValue)) != 0)
            {
                app.Errors.Add(Application.ErrAborted, ErrorLevel.Error, "The update of " + RowsetTreeDef.Name + " was stopped",
                    "RowsetTree.UpdateToDb", ObjType.RowsetTree, RowsetTreeDef);
                return Application.ErrAborted;
            }
            RowsetTreeDef.BuildSqlCommand(false);
            Connection conn = RootRowset.Node.DataConnection;
            List<Change> listChanges = new List<Change>();
            IEnumerable<Line> lines = bCurrentLineOnly
                ? (RootRowset.CurrentLine == -1 ? new Line[0] : new[] { RootRowset.m_lines[RootRowset.CurrentLine] })
                : RootRowset.m_lines.ToArray();
            int iResult = 0;
            foreach (Line line in lines)
            {
                iResult = Write(conn, RootRowset, line, false, listChanges);
                if (iResult != 0)
                    return iResult;
            }
            foreach (Change change in listChanges)
            {
                if (change.Removed)
                {
                    if (change.Rowset.m_lines.Remove(change.Line))
                        change.Line.Children.Where(c => c != null).ToList().ForEach(c => c.Detach());
                    continue;
                }
                change.Line.Values = change.NewValues;
                change.Line.State = LineState.sdLineOld;
                change.Line.InDb = true;
                change.Line.DbKey = change.Line.KeyValues(change.Rowset.RowsetDef);
            }
            foreach (Rowset rs in listChanges.Select(c => c.Rowset).Distinct())
            {
                if (rs.CurrentLine >= rs.LineCount)
                    rs.SelectLine(rs.LineCount - 1, false, false);
                rs.OnLinesReset();
            }
            if (bCommit)
                conn.Commit();
            return 0;
        }

        /// <summary>Writes one line (and what is under it); the in-memory changes are listed, to be made
        /// once every statement succeeded.</summary>
        private int Write(Connection conn, Rowset rs, Line line, bool bFatherDeleted, List<Change> listChanges)
        {
            bool bDelete = bFatherDeleted || line.State == LineState.sdLineToDelete;
            int iResult;
            if (!bDelete && (line.State == LineState.sdLineNew || line.State == LineState.sdLineModif))
            {
                int iSaveCur = rs.CurrentLine;
                rs.SelectLine(rs.m_lines.IndexOf(line), false, false);
                iResult = rs.ValidActiveLine();
                rs.SelectLine(iSaveCur, false, false);
                if (iResult != 0)
                    return iResult;
            }
            string[] arrNewValues = (string[])line.Values.Clone();
            if (!bDelete && line.State != LineState.sdLineOld)
            {
                foreach (FieldDef fldDef in rs.RowsetDef.FieldDefs.Where(f => (f.Options & FieldDefOptE.DateStampingAtUpdate) != 0))
                    arrNewValues[fldDef.Index] = DateTime.Now.ToString(FieldDef.DateTimeFormat(fldDef.Type, fldDef.MaxSize), CultureInfo.InvariantCulture);
                iResult = line.State == LineState.sdLineNew ? Insert(conn, rs, line, arrNewValues) : Modify(conn, rs, line, arrNewValues, false);
                if (iResult != 0)
                    return iResult;
                listChanges.Add(new Change { Rowset = rs, Line = line, NewValues = arrNewValues });
            }
            else if (!bDelete)
                listChanges.Add(new Change { Rowset = rs, Line = line, NewValues = arrNewValues });
            for (int i = 0; i < line.Children.Length; i++)
            {
                Rowset child = line.Children[i];
                if (child == null || line.Unread[i])
                    continue;
                foreach (Line childLine in child.m_lines.ToArray())
                {
                    iResult = Write(conn, child, childLine, bDelete, listChanges);
                    if (iResult != 0)
                        return iResult;
                }
            }
            if (bDelete)
            {
                if (line.InDb && (iResult = Modify(conn, rs, line, null, true)) != 0)
                    return iResult;
                listChanges.Add(new Change { Rowset = rs, Line = line, Removed = true });
            }
            return 0;
        }

        private int Insert(Connection conn, Rowset rs, Line line, string[] arrValues)
        {
            RowsetTreeDefNode node = rs.Node;
            List<string> listCols = new List<string>();
            List<string> listValues = new List<string>();
            foreach (KeyValuePair<RowsetTreeDefNode, FieldDef> key in node.InheritedKey)
            {
                listCols.Add(key.Value.ColPhysName);
                listValues.Add(AncestorValue(rs, key.Key, key.Value));
            }
            foreach (FieldDef fldDef in rs.RowsetDef.FieldDefs.Where(f => f.IsDatabaseLinked))
            {
                listCols.Add(fldDef.ColPhysName);
                listValues.Add(arrValues[fldDef.Index]);
            }
            string strSql = "INSERT INTO " + node.Decorate(rs.RowsetDef.TableName) + " (" + string.Join(", ", listCols.Select(node.Decorate)) +
                ") VALUES (" + string.Join(", ", listValues.Select((v, i) => ":$V" + i)) + ")";
            return Run(conn, strSql, listValues, false);
        }

        /// <summary>UPDATE (or DELETE) of a line's row, found by its father's keys and the key values
        /// it was read with.</summary>
        private int Modify(Connection conn, Rowset rs, Line line, string[] arrValues, bool bDelete)
        {
            RowsetTreeDefNode node = rs.Node;
            List<string> listValues = new List<string>();
            List<string> listSet = new List<string>();
            if (!bDelete)
            {
                foreach (FieldDef fldDef in rs.RowsetDef.FieldDefs.Where(f => f.IsDatabaseLinked))
                {
                    listSet.Add(node.Decorate(fldDef.ColPhysName) + " = :$V" + listValues.Count);
                    listValues.Add(arrValues[fldDef.Index]);
                }
            }
            List<string> listWhere = new List<string>();
            foreach (KeyValuePair<RowsetTreeDefNode, FieldDef> key in node.InheritedKey)
            {
                listWhere.Add(node.Decorate(key.Value.ColPhysName) + " = :$V" + listValues.Count);
                listValues.Add(AncestorValue(rs, key.Key, key.Value));
            }
            FieldDef[] arrKeys = rs.RowsetDef.KeyFieldDefs.ToArray();
            for (int i = 0; i < arrKeys.Length; i++)
            {
                listWhere.Add(node.Decorate(arrKeys[i].ColPhysName) + " = :$V" + listValues.Count);
                listValues.Add(line.DbKey[i]);
            }
            string strTable = node.Decorate(rs.RowsetDef.TableName);
            string strSql = (bDelete ? "DELETE FROM " + strTable : "UPDATE " + strTable + " SET " + string.Join(", ", listSet)) +
                " WHERE " + string.Join(" AND ", listWhere);
            return Run(conn, strSql, listValues, true);
        }

        private int Run(Connection conn, string strSql, List<string> listValues, bool bRowRequired)
        {
            SqlCommand cmd = conn.SqlCommands.Open(strSql, SqlOptimization.None);
            SqlCursor cursor;
            for (int i = 0; i < listValues.Count; i++)
                cmd.SetParameterValue("$V" + i, listValues[i], FieldType.VarChar);
            int iResult = cmd.Execute(out cursor);
            if (iResult == 0)
            {
                using (cursor)
                {
                    if (bRowRequired && cursor.RowsAffected == 0)
                    {
                        iResult = (int)ErrorCode.NO_DATA_FOUND;
                        conn.ErrorMessage = "The row no longer exists: " + strSql;
                    }
                }
            }
            if (iResult != 0)
                Application.Errors.Add(iResult, ErrorLevel.Error, conn.ErrorMessage, "RowsetTree.UpdateToDb", ObjType.RowsetTree, RowsetTreeDef);
            return iResult;
        }
    }

    /// <summary>Base of the typed rowset tree classes the wizard generates.</summary>
    public class TypedRowsetTreeBase : RowsetTree
    {
        protected TypedRowsetTreeBase(RowsetTreeDef rowsetTreeDef) : base(rowsetTreeDef) { }
    }

    /// <summary>Base of the typed rowset classes the wizard generates.</summary>
    public class TypedRowsetBase : Rowset
    {
        protected TypedRowsetBase(RowsetDef rowsetDef) : base(rowsetDef) { }
    }

    /// <summary>Copies whole lines between a rowset and arrays of values and states, in the order of
    /// the rowset definition's fields.</summary>
    public class RowsetBulkCopy
    {
        public string[] FieldValues;
        public FldState[] FieldStates;
        public FieldDef[] FieldDefs;
        private Rowset m_rs;
        private bool m_bExtValue;
        private bool m_bValidate;

        public RowsetBulkCopy(RowsetDef rowsetDef)
        {
            FieldDefs = rowsetDef.FieldDefs.ToArray();
            FieldValues = new string[FieldDefs.Length];
            FieldStates = new FldState[FieldDefs.Length];
        }

        public void StartLoading(Rowset rs, bool bExtValue, bool bValidate)
        {
            m_rs = rs;
            m_bExtValue = bExtValue;
            m_bValidate = bValidate;
        }

        public void EndLoading() { m_rs = null; }

        /// <summary>Adds the arrays as a new line in that state (a line not new counts as one from the
        /// database), and makes it current.</summary>
        public ErrorCode AddLine(LineState eState)
        {
            Line line = new Line(m_rs);
            m_rs.InsertLine(m_rs.LineCount, line);
            return Store(line, eState, true);
        }

        /// <summary>Writes the arrays into the current line, which takes that state.</summary>
        public ErrorCode SetLine(LineState eState)
        {
            return Store(m_rs.CurLine(), eState, false);
        }

        private ErrorCode Store(Line line, LineState eState, bool bNew)
        {
            for (int i = 0; i < FieldDefs.Length; i++)
            {
                string strValue = FieldValues[i] ?? string.Empty;
                line.Values[i] = m_bExtValue ? FieldDefs[i].ToIntValue(strValue) : strValue;
                line.States[i] = FieldStates[i];
            }
            line.State = eState;
            if (bNew || !line.InDb)
            {
                line.InDb = eState != LineState.sdLineNew;
                line.DbKey = line.KeyValues(m_rs.RowsetDef);
            }
            m_rs.OnLineChanged(m_rs.CurrentLine, null);
            return m_bValidate ? (ErrorCode)m_rs.ValidActiveLine() : ErrorCode.sdNoErr;
        }

        public void StartCopyToArray(Rowset rs, bool bExtValue)
        {
            m_rs = rs;
            m_bExtValue = bExtValue;
        }

        public void CopyLineToArray(int iLine)
        {
            Line line = m_rs.GetLine(iLine);
            for (int i = 0; i < FieldDefs.Length; i++)
            {
                FieldValues[i] = m_bExtValue ? FieldDefs[i].ToExtValue(line.Values[i]) : line.Values[i];
                FieldStates[i] = line.States[i];
            }
        }

        public void EndCopyToArray() { m_rs = null; }
    }
}
