// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// Rowsets keep their lines in memory: each line holds its field values and states, its line state,
// a bookmark, and the child rowsets of the tree under it. Line changes raise the application's
// LineInserted, LineDeleted, LineChanged and LinesReset events unless the rowset (or one above it)
// has its line events frozen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DalteRia
{
    internal class Line
    {
        private static long s_lLastBookmark;

        internal readonly IntPtr Bookmark = new IntPtr(Interlocked.Increment(ref s_lLastBookmark));
        internal string[] Values;
        internal FldState[] States;
        internal LineState State;
        /// <summary>True when the line's row is in the database, under the key values of DbKey.</summary>
        internal bool InDb;
        internal string[] DbKey;
        internal Rowset[] Children;
        internal bool[] Unread;

        internal Line(Rowset rs)
        {
            int nFields = rs.RowsetDef.FieldDefs.Count;
            int nChildren = rs.Node == null ? 0 : rs.Node.Nodes.Count;
            Values = Enumerable.Repeat(string.Empty, nFields).ToArray();
            States = new FldState[nFields];
            Children = new Rowset[nChildren];
            Unread = new bool[nChildren];
            State = LineState.sdLineNew;
        }

        internal string[] KeyValues(RowsetDef rsDef)
        {
            return rsDef.KeyFieldDefs.Select(f => Values[f.Index]).ToArray();
        }
    }

    public class Rowset : DalteRiaObject, IDisposable
    {
        internal readonly List<Line> m_lines = new List<Line>();
        private readonly Stack<IntPtr> m_stackPos = new Stack<IntPtr>();
        private readonly Rowset m_father;
        internal readonly Line m_fatherLine;
        private readonly Rowset m_prevActive;
        private int m_iCur = -1;
        private int m_iFreeze;
        private Fields m_fields;

        /// <summary>A basic rowset of a definition, outside any tree; it becomes the definition's
        /// active rowset until it is disposed.</summary>
        public Rowset(RowsetDef rowsetDef) : this(rowsetDef, null, null, null, null)
        {
            m_prevActive = rowsetDef.ActiveRowset;
            rowsetDef.ActiveRowset = this;
        }

        internal Rowset(RowsetDef rowsetDef, RowsetTree tree, RowsetTreeDefNode node, Rowset father, Line fatherLine)
        {
            RowsetDef = rowsetDef;
            RowsetTree = tree;
            Node = node;
            m_father = father;
            m_fatherLine = fatherLine;
            Type = tree == null ? RowsetType.RT_BASIC : (father == null ? RowsetType.RT_MASTER : RowsetType.RT_DETAIL);
        }

        public Application Application { get { return RowsetDef.Application; } }
        public RowsetDef RowsetDef { get; private set; }
        /// <summary>The tree node of the rowset; null for a basic rowset.</summary>
        public RowsetTreeDefNode Node { get; private set; }
        public RowsetTree RowsetTree { get; private set; }
        public Rowset FatherRowset { get { return m_father; } }
        /// <summary>The line of the father rowset that this rowset belongs to.</summary>
        public int FatherLine { get { return m_father == null ? -1 : m_father.m_lines.IndexOf(m_fatherLine); } }
        public RowsetType Type { get; private set; }
        public override bool IsDetached { get { return m_bDetached || RowsetDef.IsDetached; } }

        public Fields Fields { get { return m_fields ?? (m_fields = new Fields(this)); } }

        /// <summary>The child rowsets of the current line, one a child node.</summary>
        public Rowsets ChildRowsets { get { return new Rowsets(this); } }

        public int LineCount { get { return m_lines.Count; } }
        public int UndelLineCount { get { return m_lines.Count(l => l.State != LineState.Deleted); } }
        public int CurrentLine { get { return m_iCur; } }
        public int CurrentUndelLine { get { return UndelLineFromLine(m_iCur); } }

        /// <summary>The state of the current line.</summary>
        public LineState LineState
        {
            get { return CurLine().State; }
            set { CurLine().State = value; }
        }

        public LineState ThisLineState(int iLine) { return GetLine(iLine).State; }

        /// <summary>Makes the line current and the rowset active; bSelectFather also selects the
        /// father's line that holds this rowset, bSelectChildren the child rowsets of the line.</summary>
        public int SelectLine(int iLine, bool bSelectFather, bool bSelectChildren)
        {
            if (iLine != -1)
                GetLine(iLine);
            m_iCur = iLine;
            Select(bSelectFather, bSelectChildren);
            return 0;
        }

        public void Select() { Select(true, false); }

        /// <summary>Makes this rowset the active rowset of its definition.</summary>
        public void Select(bool bSelectFather, bool bSelectChildren)
        {
            RowsetDef.ActiveRowset = this;
            if (bSelectFather && m_father != null && FatherLine != -1)
                m_father.SelectLine(FatherLine, true, false);
            if (bSelectChildren && m_iCur != -1)
            {
                foreach (Rowset child in ChildRowsets)
                {
                    if (child.m_iCur == -1 && child.LineCount != 0)
                        child.m_iCur = 0;
                    child.Select(false, true);
                }
            }
        }

        public Rowset GetChild(int iChild, bool bReadChild, bool bSelectChild)
        {
            return m_iCur == -1 ? null : GetChild(iChild, m_iCur, bReadChild, bSelectChild);
        }

        /// <summary>The child rowset of a line. A delayed child not read yet is read when bReadChild
        /// is set (DbBeforeReadingUnreadChild first lets a handler do it), else null is returned.</summary>
        public Rowset GetChild(int iChild, int iLine, bool bReadChild, bool bSelectChild)
        {
            int nChildren = Node == null ? 0 : Node.Nodes.Count;
            if (iChild < 0 || iChild >= nChildren)
                throw new ParamException("Invalid child", (int)LibException.sdInvalidLineId, iChild, 0, "ChildId");
            Line line = GetLine(iLine);
            if (line.Unread[iChild])
            {
                if (!bReadChild)
                    return null;
                ReadUnreadChild(iChild, iLine);
            }
            Rowset child = ChildOf(line, iChild);
            if (bSelectChild)
                child.Select(false, false);
            return child;
        }

        /// <summary>Marks the child of a line unread (its lines are dropped, to be read again) or read.</summary>
        public void SetChildUnreadState(int iChild, int iLine, bool bUnread)
        {
            Line line = GetLine(iLine);
            if (iChild < 0 || iChild >= line.Children.Length)
                throw new ParamException("Invalid child", (int)LibException.sdInvalidLineId, iChild, 0, "ChildId");
            if (bUnread && line.Children[iChild] != null)
            {
                line.Children[iChild].Detach();
                line.Children[iChild] = null;
            }
            line.Unread[iChild] = bUnread;
        }

        public int AddBlankLine() { return AddBlankLine(true); }

        /// <summary>Adds a new blank line at the end (bAppend) or before the current line, and makes it
        /// current. Returns the line count.</summary>
        public int AddBlankLine(bool bAppend)
        {
            int iLine = (bAppend || m_iCur == -1) ? m_lines.Count : m_iCur;
            InsertLine(iLine, new Line(this));
            return m_lines.Count;
        }

        /// <summary>Deletes the current line: a line that is in the database is marked deleted (it is
        /// deleted at the next update), a new line leaves the rowset.</summary>
        public void DeleteLine()
        {
            Line line = CurLine();
            if (!line.InDb)
            {
                RemoveLine();
                return;
            }
            line.State = LineState.sdLineToDelete;
            OnLineDeleted(new RowsetLineDeletedEventArgs(this, m_iCur, line.Bookmark, false));
        }

        /// <summary>Takes the current line out of the rowset, without touching the database.</summary>
        public void RemoveLine()
        {
            Line line = CurLine();
            int iLine = m_iCur;
            m_lines.RemoveAt(iLine);
            DetachChildren(line);
            if (m_iCur >= m_lines.Count)
                m_iCur = m_lines.Count - 1;
            OnLineDeleted(new RowsetLineDeletedEventArgs(this, iLine, line.Bookmark, true));
        }

        public void Empty()
        {
            EmptyQuiet();
            OnLinesReset();
        }

        /// <summary>Checks the current line's values against their field definitions: 0, or an error
        /// code with an error added to the application for the first bad value.</summary>
        public int ValidActiveLine()
        {
            Line line = CurLine();
            foreach (FieldDef fldDef in RowsetDef.FieldDefs)
            {
                string strError = fldDef.CheckValue(line.Values[fldDef.Index]);
                if (strError != null)
                {
                    Application.Errors.Add(Application.ErrInvalidValue, ErrorLevel.Error, RowsetDef.Name + "." + fldDef.Name + ": " + strError,
                        "Rowset.ValidActiveLine", ObjType.Field, fldDef);
                    return Application.ErrInvalidValue;
                }
            }
            return 0;
        }

        /// <summary>Selects the first line from iStart whose primary key values equal arrKey; returns
        /// that line, or -1.</summary>
        public int FindUsingPrimaryKey(int iStart, bool bSelectFather, bool bSelectChildren, bool bExtValue, object[] arrKey)
        {
            FieldDef[] arrKeyDefs = RowsetDef.KeyFieldDefs.ToArray();
            for (int i = Math.Max(0, iStart); i < m_lines.Count; i++)
            {
                bool bMatch = arrKeyDefs.Length == arrKey.Length;
                for (int k = 0; bMatch && k < arrKeyDefs.Length; k++)
                {
                    string strValue = m_lines[i].Values[arrKeyDefs[k].Index];
                    if (bExtValue)
                        strValue = arrKeyDefs[k].ToExtValue(strValue);
                    bMatch = strValue == Convert.ToString(arrKey[k], System.Globalization.CultureInfo.InvariantCulture);
                }
                if (bMatch)
                {
                    SelectLine(i, bSelectFather, bSelectChildren);
                    return i;
                }
            }
            return -1;
        }

        public void SaveLinePos()
        {
            m_stackPos.Push(m_iCur == -1 ? IntPtr.Zero : m_lines[m_iCur].Bookmark);
        }

        /// <summary>Puts back the current line saved last (if it is still there); bSelect makes the
        /// rowset active again.</summary>
        public void RestoreLinePos(bool bSelect)
        {
            if (m_stackPos.Count == 0)
                return;
            IntPtr bmk = m_stackPos.Pop();
            m_iCur = bmk == IntPtr.Zero ? -1 : LineFromBookmark(bmk);
            if (m_iCur == -1 && m_lines.Count != 0)
                m_iCur = 0;
            if (bSelect)
                Select(false, false);
        }

        public void FreezeLineEvent() { m_iFreeze++; }

        /// <summary>Unfreezes the line events; the last unfreeze raises LinesReset, as the lines may
        /// have changed meanwhile.</summary>
        public void UnfreezeLineEvent()
        {
            if (m_iFreeze > 0 && --m_iFreeze == 0)
                OnLinesReset();
        }

        public IntPtr LineBookmark(int iLine)
        {
            return (iLine < 0 || iLine >= m_lines.Count) ? IntPtr.Zero : m_lines[iLine].Bookmark;
        }

        public int LineFromBookmark(IntPtr bmk)
        {
            return m_lines.FindIndex(l => l.Bookmark == bmk);
        }

        /// <summary>The line of the iUndelLine-th line that is not deleted, or -1.</summary>
        public int LineFromUndelLine(int iUndelLine)
        {
            for (int i = 0, iUndel = 0; i < m_lines.Count; i++)
            {
                if (m_lines[i].State != LineState.Deleted && iUndel++ == iUndelLine)
                    return i;
            }
            return -1;
        }

        /// <summary>The rank of a line among the lines not deleted; -1 for a deleted line.</summary>
        public int UndelLineFromLine(int iLine)
        {
            if (iLine < 0 || iLine >= m_lines.Count || m_lines[iLine].State == LineState.Deleted)
                return -1;
            return m_lines.Take(iLine).Count(l => l.State != LineState.Deleted);
        }

        /// <summary>Releases a basic rowset: its definition's active rowset goes back to the one before.</summary>
        public void Dispose()
        {
            if (RowsetDef.ActiveRowset == this)
                RowsetDef.ActiveRowset = m_prevActive;
            Detach();
        }

        internal Line CurLine()
        {
            if (m_iCur == -1)
                throw new ParamException("No current line in " + RowsetDef.Name, (int)LibException.sdInvalidLineId, -1, 0, "LineId");
            return m_lines[m_iCur];
        }

        internal Line GetLine(int iLine)
        {
            if (iLine == -1 && m_iCur != -1)
                iLine = m_iCur;
            if (iLine < 0 || iLine >= m_lines.Count)
                throw new ParamException("Invalid line in " + RowsetDef.Name, (int)LibException.sdInvalidLineId, iLine, 0, "LineId");
            return m_lines[iLine];
        }

        internal Rowset ChildOf(Line line, int iChild)
        {
            return line.Children[iChild] ?? (line.Children[iChild] = new Rowset(Node.Nodes[iChild].RowsetDef, RowsetTree, Node.Nodes[iChild], this, line));
        }

        internal void InsertLine(int iLine, Line line)
        {
            m_lines.Insert(iLine, line);
            m_iCur = iLine;
            Select(false, false);
            OnLineInserted(iLine);
        }

        internal void EmptyQuiet()
        {
            foreach (Line line in m_lines)
                DetachChildren(line);
            m_lines.Clear();
            m_iCur = -1;
        }

        /// <summary>Writes a field value on a line; an unchanged line becomes modified and the field's
        /// controls show the value again. With bJoin, a field with a join query runs it (after
        /// FldBeforeJoin) to fill the fields it names.</summary>
        internal void SetValue(int iLine, int iField, string strValue, bool bJoin)
        {
            Line line = GetLine(iLine);
            strValue = strValue ?? string.Empty;
            if (line.Values[iField] == strValue)
                return;
            line.Values[iField] = strValue;
            if (line.State == LineState.sdLineOld)
                line.State = LineState.sdLineModif;
            Field fld = Fields[iField];
            OnLineChanged(m_lines.IndexOf(line), fld);
            Module1.FldShowValueV(fld.FieldDef);
            if (bJoin && fld.FieldDef.JoinAtomName.Length != 0)
                RunJoin(fld, m_lines.IndexOf(line));
        }

        private void RunJoin(Field fld, int iLine)
        {
            Application app = Application;
            FieldEventArgs e = new FieldEventArgs(fld);
            // The changed line is the current one, for the event's handlers as for the local join.
            m_iCur = iLine;
            Select(true, false);
            app.OnFldBeforeJoin(e);
            if ((e.EventState & (EventState.Join | EventState.Error)) != 0 || !app.IsAtomExist(fld.FieldDef.JoinAtomName, AtomType.Query))
                return;
            Connection conn = Node == null ? app.DataConnection : Node.DataConnection;
            SqlCursor cursor;
            int iResult = conn.Execute(app.GetAtomText(fld.FieldDef.JoinAtomName, AtomType.Query), SqlOptimization.Single, out cursor);
            if (iResult != 0)
            {
                app.Errors.Add(iResult, ErrorLevel.Error, conn.ErrorMessage, "Field.Join", ObjType.Field, fld.FieldDef);
                return;
            }
            using (cursor)
                cursor.Fetch();
        }

        private void ReadUnreadChild(int iChild, int iLine)
        {
            Line line = m_lines[iLine];
            m_iCur = iLine;
            Select(true, false);
            DbDelayReadingEventArgs e = new DbDelayReadingEventArgs(this, Node.Nodes[iChild], true);
            Application.OnDbBeforeReadingUnreadChild(e);
            line.Unread[iChild] = false;
            if ((e.EventState & (EventState.Join | EventState.Error)) == 0)
                RowsetTree.ReadChild(this, line, iChild);
        }

        internal void Detach()
        {
            m_bDetached = true;
            if (RowsetDef.ActiveRowset == this)
                RowsetDef.ActiveRowset = null;
            foreach (Line line in m_lines)
                DetachChildren(line);
        }

        private static void DetachChildren(Line line)
        {
            foreach (Rowset child in line.Children)
            {
                if (child != null)
                    child.Detach();
            }
        }

        internal bool IsFrozen { get { return m_iFreeze > 0 || (m_father != null && m_father.IsFrozen); } }

        internal void OnLineInserted(int iLine)
        {
            if (!IsFrozen)
                Application.OnLineInserted(new RowsetLineEventArgs(this, iLine));
        }

        internal void OnLineDeleted(RowsetLineDeletedEventArgs e)
        {
            if (!IsFrozen)
                Application.OnLineDeleted(e);
        }

        internal void OnLineChanged(int iLine, Field fld)
        {
            if (!IsFrozen)
                Application.OnLineChanged(new RowsetLineChangedEventArgs(this, iLine, fld));
        }

        internal void OnLinesReset()
        {
            if (!IsFrozen)
                Application.OnLinesReset(new RowsetLineEventArgs(this, -1));
        }
    }

    /// <summary>The child rowsets of a rowset's current line: Count is the number of child nodes, the
    /// enumeration gives the children that are read.</summary>
    public class Rowsets : IEnumerable<Rowset>
    {
        private readonly Rowset m_rs;

        internal Rowsets(Rowset rs) { m_rs = rs; }

        public int Count { get { return m_rs.Node == null ? 0 : m_rs.Node.Nodes.Count; } }

        public IEnumerator<Rowset> GetEnumerator()
        {
            for (int i = 0; i < Count && m_rs.CurrentLine != -1; i++)
            {
                Rowset child = m_rs.GetChild(i, m_rs.CurrentLine, false, false);
                if (child != null)
                    yield return child;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Field
    {
        private readonly int m_iIndex;

        internal Field(Rowset rs, FieldDef fieldDef)
        {
            Rowset = rs;
            FieldDef = fieldDef;
            m_iIndex = fieldDef.Index;
        }

        public Application Application { get { return Rowset.Application; } }
        public FieldDef FieldDef { get; private set; }
        public Rowset Rowset { get; private set; }

        /// <summary>The value on the current line ("" when there is none). Setting it marks an
        /// unchanged line modified, raises LineChanged and runs the field's join.</summary>
        public string Value
        {
            get { return Rowset.CurrentLine == -1 ? string.Empty : GetValue(Rowset.CurrentLine, false); }
            set { Rowset.CurLine(); Rowset.SetValue(Rowset.CurrentLine, m_iIndex, value, true); }
        }

        public bool IsNull() { return string.IsNullOrEmpty(Value); }

        /// <summary>The value of a line (-1: the current line), internal or external.</summary>
        public string GetValue(int iLine, bool bExtValue)
        {
            string strValue = Rowset.GetLine(iLine).Values[m_iIndex];
            return bExtValue ? FieldDef.ToExtValue(strValue) : strValue;
        }

        public DateTime? GetValueAsDateTime(int iLine)
        {
            return FieldDef.ConvertValueToDateTime(GetValue(iLine, false), FieldDef.Type, FieldDef.MaxSize);
        }
    }

    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> m_list;

        internal Fields(Rowset rs)
        {
            m_list = rs.RowsetDef.FieldDefs.Select(f => new Field(rs, f)).ToList();
        }

        public int Count { get { return m_list.Count; } }
        public Field this[int i] { get { return m_list[i]; } }
        /// <summary>The field with that name, or null.</summary>
        public Field this[string strName] { get { return m_list.FirstOrDefault(f => Repository.SameName(f.FieldDef.Name, strName)); } }
        public IEnumerator<Field> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_list.GetEnumerator(); }
    }
}
