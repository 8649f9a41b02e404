/*
 * Presents a rowset as a bindable list so data-bound controls can show and edit its lines, with
 * each field exposed as a string property. Each list item is a RowsetLine wrapper cached by line
 * bookmark; list indexes are turned into rowset line numbers, either directly, through the
 * rowset's undeleted-line numbering, or through a sorted wrapper list when a sort is applied.
 * After a rowset is attached, the adaptor subscribes to the application's line events and turns
 * them into ListChanged notifications. A new line is added in two steps: AddNew parks the inserted
 * wrapper as pending, then EndEdit commits it or CancelEdit deletes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DalteRia;

namespace DalteRia.Toolkit
{
	/// <summary>
	/// Implements an adaptor for using rowsets as datasources in a data binding context.
	/// Note that this implementation strictly respect the belief that a rowset always have at least one
	/// line. Therefor an empty line always exists.
	/// </summary>
	public class RowsetDataBindingAdaptor : IBindingList, ITypedList, IDisposable
	{
		/// <summary>
		/// Definition supplying the field list for GetItemProperties and the check that a newly
		/// attached rowset has the same definition.
		/// </summary>
		protected RowsetDef m_rsDef;
		protected Rowset m_rs;
		protected bool m_bShowDeletedLine;
		protected bool m_bAllowNew; 
		protected bool m_bAllowEdit; 
		protected bool m_bAllowDelete; 
		protected bool m_bDesignMode;
		protected bool m_bNewLineBeingAdded;
		/// <summary>
		/// Cache of wrappers keyed by line bookmark, so the same RowsetLine object is returned for
		/// a line on each lookup; the pending new line is kept out of it until EndEdit.
		/// </summary>
		protected Dictionary<System.IntPtr, RowsetLine> m_dictRowsetLine;
		protected PropertyDescriptorCollection m_propDescs;
		/// <summary>
		/// Shared item with a zero bookmark, returned whenever no rowset is attached so the list
		/// still holds exactly one line.
		/// </summary>
		protected RowsetLine m_rowsetLineEmpty;
		protected RowsetLine m_rowsetLineBeingEdited;
		/// <summary>
		/// Pending line created by AddNew and not yet committed by EndEdit or discarded by
		/// CancelEdit.
		/// </summary>
		protected RowsetLine m_rowsetLineAdded;
		protected FieldDefPropDesc m_sortPropDesc;
		protected ListSortDirection m_eSortDirection;
		/// <summary>
		/// Lines in sort order while a sort is applied, null otherwise; indexes come from this list
		/// instead of the rowset when it is set.
		/// </summary>
		protected List<RowsetLine> m_listSortedLines;
		/// <summary>
		/// Shared Reset notification; index -1 tells listeners to reload the whole list.
		/// </summary>
		protected static ListChangedEventArgs ResetEventArgs = new ListChangedEventArgs(ListChangedType.Reset, -1);
		protected System.IntPtr m_bmkLastSelectedLine;

		private RowsetDataBindingAdaptor(RowsetDef rsDef, Rowset rs, bool bShowDeletedLine, bool bAllowNew, bool bAllowEdit, bool bAllowDelete, bool bDesignMode)
		{
			m_rs = null;
			m_rsDef = rsDef;
			// Deleted lines are hidden whenever deletion is allowed, so a line deleted through the
			// list disappears from it.
			m_bShowDeletedLine = bAllowDelete ? false : bShowDeletedLine;
			m_bAllowNew = bAllowNew;
			m_bAllowEdit = bAllowEdit;
			m_bAllowDelete = bAllowDelete;
			m_bDesignMode = bDesignMode;
			m_bNewLineBeingAdded = false;
			m_rowsetLineEmpty = new RowsetLine(this, IntPtr.Zero);
			m_bmkLastSelectedLine = IntPtr.Zero;

			// m_rs is still null here, so this first pass sizes the cache for 4 entries; SetRowset
			// runs Refresh again once a rowset is attached.
			InitAdaptor();
			Rowset = rs;
		}
		public RowsetDataBindingAdaptor(Rowset rs, bool bShowDeletedLine, bool bAllowNew, bool bAllowEdit, bool bAllowDelete) : this(rs.RowsetDef, rs, bShowDeletedLine, bAllowNew, bAllowEdit, bAllowDelete, false)
		{
		}

		public RowsetDataBindingAdaptor(RowsetDef rsDef, bool bShowDeletedLine, bool bAllowNew, bool bAllowEdit, bool bAllowDelete, bool bDesignMode) : this(rsDef, null, bShowDeletedLine, bAllowNew, bAllowEdit, bAllowDelete, bDesignMode)
		{
		}

		public virtual void Dispose()
		{
			Rowset = null;
		}

		protected virtual void InitAdaptor()
		{
			Rowset rs = Rowset;
			int cap;
			if (rs == null)
				cap = 4;
			else
			{
				cap = rs.LineCount;
				// Cache capacity: 10 lines gives 64 entries, 100 lines gives 200.
				cap = (cap < 32) ? 64 : cap*2;
			}
			m_dictRowsetLine = new Dictionary<IntPtr, RowsetLine>(cap);
			m_rowsetLineBeingEdited = null;
			m_sortPropDesc = null;
			m_eSortDirection = ListSortDirection.Ascending;
			m_listSortedLines = null;
			m_rowsetLineAdded = null;
			m_bmkLastSelectedLine = IntPtr.Zero;
		}

		/// <summary>
		/// Drops every cached wrapper, the sort and the pending line, then tells listeners to
		/// reload everything.
		/// </summary>
		public void Refresh()
		{
			InitAdaptor();
			OnListChanged(ResetEventArgs);
		}

		/// <summary>
		/// Returns the cached wrapper for a bookmark, creating and caching one on first use. When
		/// deleted lines are hidden, an unknown or deleted line yields null. While AddNew is
		/// running, a new wrapper becomes the pending line instead of entering the cache.
		/// </summary>
		public RowsetLine GetRowsetLineAt(IntPtr bmk)
		{
			RowsetLine line;
			if (m_rowsetLineAdded != null && m_rowsetLineAdded.Bookmark == bmk)
			{
				// Woo, we are adding a line.
				line = m_rowsetLineAdded;
			}
			else if (!m_dictRowsetLine.TryGetValue(bmk, out line))
			{
				// See if the line exist
				if (m_bShowDeletedLine)
				{
					line = new RowsetLine(this, bmk);
				}
				else
				{
					int iLine = m_rs.LineFromBookmark(bmk);
					if (iLine != -1 && m_rs.ThisLineState(iLine) != LineState.Deleted)
					{
						line = new RowsetLine(this, bmk);
					}
					else
					{
						line = null;
					}
				}
				if (line != null)
				{
					if (m_bNewLineBeingAdded)
					{
						// We are adding a new line for a rowset that is not the one we have set.
						m_rowsetLineAdded = line;
					}
					else
					{
						m_dictRowsetLine.Add(bmk, line);
						// A wrapper first seen while sorted goes to the end of the sorted list so
						// indexes stay within range.
						if (m_listSortedLines != null)
							m_listSortedLines.Add(line);
					}
				}
			}
			return line;
		}

		public bool IsUncommitedNewLine { get { return m_rowsetLineAdded != null; } }

		protected virtual void OnListChanged(ListChangedEventArgs e)
		{
			// Exceptions thrown by ListChanged handlers are rethrown wrapped in a SystemException
			// that suggests calling Refresh.
			try
			{
				if (ListChanged != null)
					ListChanged(this, e);
			}
			catch (Exception ex)
			{
				SystemException ex2 = new SystemException("The Adaptor is out of sync with the rowset. Did you forget to do a Refresh()?", ex);
				throw ex2;
			}
		}

		public void InvalidateRow(RowsetLine rsLine)
		{
			if (rsLine == null)
				OnListChanged(ResetEventArgs);
			else
				rsLine.OnPropertyChanged(new PropertyChangedEventArgs(""));
		}

		public void CancelEdit()
		{
			if (m_rowsetLineAdded != null)
			{
				// The pending line is made current before it is removed or deleted;
				// app_LineDeleted then clears m_rowsetLineAdded when the bookmark of the deleted
				// line matches it.
				m_rowsetLineAdded.SelectThisLine();
				if (m_bShowDeletedLine)
					m_rs.RemoveLine();
				else
					m_rs.DeleteLine();
			}
		}

		/// <summary>
		/// Commits the pending line: it moves into the cache and the sorted list, the pending slot
		/// is cleared so IndexOf looks it up as a tracked line, and ItemAdded is raised at that
		/// index.
		/// </summary>
		public void EndEdit()
		{
			if (m_rowsetLineAdded != null)
			{
				// We are committing a new line.
				int savline = m_rs.CurrentLine;
				m_dictRowsetLine.Add(m_rowsetLineAdded.Bookmark, m_rowsetLineAdded);
				if (m_listSortedLines != null)
					m_listSortedLines.Add(m_rowsetLineAdded);
				RowsetLine lineAdded = m_rowsetLineAdded;
				m_rowsetLineAdded = null;
				int iLine = this.IndexOf(lineAdded);
				OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, iLine));
			}
		}

		/// <summary>
		/// The sorter returns rowset line numbers in sorted order; each is turned into its bookmark
		/// and then into its cached wrapper.
		/// </summary>
		protected virtual List<RowsetLine> SortAdapterContent(Field fld, bool bAscending, bool bIgnoreCase)
		{
			List<RowsetLine> lines;

			RowsetSorter sorter = RowsetSorter.CreateRowsetSorter(fld, ShowDeletedLine, bAscending, bIgnoreCase);
			int[] sorted = sorter.Sort();
			int count = sorted.Length;
			lines = new List<RowsetLine>(count);
			Rowset rs = fld.Rowset;
			for (int i = 0; i < count;i++)
			{
				IntPtr bmk = rs.LineBookmark(sorted[i]);
				RowsetLine line = GetRowsetLineAt(bmk);
				lines.Add(line);
			}
			return lines;
		}

		protected virtual void CreateSortList(FieldDef fldDef, System.ComponentModel.ListSortDirection eDirection)
		{
			if (m_rs != null)
			{
				// The field is looked up by name in the attached rowset, and the sort ignores
				// case; with no rowset the current sort list is left unchanged.
				Field fld = m_rs.Fields[fldDef.Name];
				m_listSortedLines = SortAdapterContent(fld, eDirection == System.ComponentModel.ListSortDirection.Ascending, true);
			}
		}

		public RowsetDef RowsetDef { get { return m_rsDef; } }
		/// <summary>
		/// Events come from the application shared by every rowset of this definition, so only
		/// events for the attached rowset are handled.
		/// </summary>
		void app_LineInserted(object sender, RowsetLineEventArgs e)
		{
			if (e.Rowset == m_rs && m_rs != null)
			{
				RowsetLine line;
				IntPtr bmk;
				int iLine = e.LineNb;
				bmk = m_rs.LineBookmark(iLine);
				// During AddNew the wrapper already parked as pending is reused, so
				// GetRowsetLineAt and this handler do not create two objects for one line.
				line = (m_bNewLineBeingAdded && m_rowsetLineAdded != null) ? m_rowsetLineAdded : new RowsetLine(this, bmk);
				if (!m_bShowDeletedLine)
					iLine = m_rs.UndelLineFromLine(iLine);
				if (m_bNewLineBeingAdded)
				{
					// We add a line for a rowset we are not tracking yet. Put it in the temporary add line.
					m_rowsetLineAdded = line;
				}
				else
				{
					if (!m_dictRowsetLine.ContainsKey(line.Bookmark))
					{
						m_dictRowsetLine.Add(line.Bookmark, line);
						if (m_listSortedLines != null)
							m_listSortedLines.Add(line);	// Add at the end. this is not very sorted, but is fast and nobody should expect better
					}
				}
				OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, iLine));
			}
		}

		private int FindDeletedLineIndex(int iLineNb)
		{
			// Find the first previous line that is not deleted
			int iDeletedLineNb;
			if (m_bShowDeletedLine)
			{
				iDeletedLineNb = iLineNb;
			}
			else
			{
				iLineNb--;
				// The loop also tests line 0, so when every earlier line is deleted the scan ends
				// at -1 and the index is 0.
				while (iLineNb >= 0 && m_rs.ThisLineState(iLineNb) == LineState.Deleted)
					iLineNb--;
				if (iLineNb < 0)
					iDeletedLineNb = 0;	// 0 is the index of the deleted line when line 0 is deleted, iLine==-1
				else
					iDeletedLineNb = m_rs.UndelLineFromLine(iLineNb) + 1;
			}
			return iDeletedLineNb;
		}

		void app_LineDeleted(object sender, RowsetLineDeletedEventArgs e)
		{
			if (e.Rowset == m_rs && m_rs != null)
			{
				// When deleted lines are shown, a soft delete leaves the row in the list; only a
				// removal changes the list.
				if (!m_bShowDeletedLine || e.Removed)
				{
					IntPtr bmk = e.LineBookmark;
					if (bmk != IntPtr.Zero)
					{
						if (m_rowsetLineBeingEdited != null && m_rowsetLineBeingEdited.Bookmark == bmk)
							m_rowsetLineBeingEdited = null;
						RowsetLine line;
						int iDeletedLineNb;
						if (m_rowsetLineAdded != null && m_rowsetLineAdded.Bookmark == bmk)
						{
							line = m_rowsetLineAdded;
							m_rowsetLineAdded = null;
							iDeletedLineNb = FindDeletedLineIndex(e.LineNb);
						}
						else
						{
							// When deleted lines are hidden and the line was never cached, this
							// may return null, and then no ItemDeleted is raised.
							line = GetRowsetLineAt(bmk);
							if (line == null)
								iDeletedLineNb = -1;
							else
							{
								if (m_listSortedLines != null)
								{
									// While sorted, the notified index is the line's position in
									// the sorted list, and the line is taken out of that list.
									iDeletedLineNb = m_listSortedLines.IndexOf(line);
									if (iDeletedLineNb != -1)
										m_listSortedLines.RemoveAt(iDeletedLineNb);
								}
								else
								{
									iDeletedLineNb = FindDeletedLineIndex(e.LineNb);
								}
								m_dictRowsetLine.Remove(line.Bookmark);
							}
						}
						if (line != null && iDeletedLineNb != -1)
						{
							ListChangedEventArgs args = new ListChangedEventArgs(ListChangedType.ItemDeleted, iDeletedLineNb);
							OnListChanged(args);
						}
					}
				}
			}
		}

		void app_LineChanged(object sender, RowsetLineChangedEventArgs e)
		{
			if (e.Rowset == m_rs && m_rs != null)
			{
				// A line number of -1 gives a zero bookmark, and the event is ignored.
				IntPtr bmk = (e.LineNb == -1) ? IntPtr.Zero : m_rs.LineBookmark(e.LineNb);
				if (bmk != IntPtr.Zero)
				{
					RowsetLine lineOut = GetRowsetLineAt(bmk);
					if (lineOut != null)
					{
						RowsetLine lineBeingEdited = m_rowsetLineBeingEdited;
						if (lineOut == lineBeingEdited)
						{
							// For the line being edited, refresh notifications are held back while
							// ChangingValueCount is nonzero.
							if (lineBeingEdited.ChangingValueCount == 0)
								this.InvalidateRow(lineOut);
						}
						else
						{
							this.InvalidateRow(lineOut);
						}
					}
				}
			}
		}

		void app_LinesReset(object sender, RowsetLineEventArgs e)
		{
			if (e.Rowset == m_rs && m_rs != null)
			{
				this.Refresh();
			}
		}
		/// <summary>
		/// Swaps the attached rowset. Handlers are unsubscribed before the swap and subscribed
		/// again afterwards, so events for only one rowset are handled. Edit and pending state is
		/// cleared. A detached definition has no application, so no events are received.
		/// </summary>
		public void SetRowset(Rowset rs, bool bRefresh)
		{
			Application app;
			RowsetDef rsDef = RowsetDef;
			app = (rsDef != null && !rsDef.IsDetached) ? rsDef.Application : null;
			if (rs != m_rs)
			{
				if (rs != null && rsDef != null && rs.RowsetDef != rsDef)
					throw new ArgumentException("Must be same rowset definition");
				if (m_rs != null && app != null)
				{
					app.LineChanged -= new LineChangedEventHandler(app_LineChanged);
					app.LineDeleted -= new LineDeletedEventHandler(app_LineDeleted);
					app.LineInserted -= new LineInsertedEventHandler(app_LineInserted);
					app.LinesReset -= new LinesResetEventHandler(app_LinesReset);
				}
				m_bNewLineBeingAdded = false;
				m_rowsetLineBeingEdited = null;
				m_rowsetLineAdded = null;
				m_rs = rs;
				if (bRefresh)
					this.Refresh();
				if (m_rs != null && app != null)
				{
					app.LineChanged += new LineChangedEventHandler(app_LineChanged);
					app.LineDeleted += new LineDeletedEventHandler(app_LineDeleted);
					app.LineInserted += new LineInsertedEventHandler(app_LineInserted);
					app.LinesReset += new LinesResetEventHandler(app_LinesReset);
				}
			}
		}

		public void SetRowset(Rowset rs)
		{
			SetRowset(rs, true);
		}

		public Rowset Rowset
		{
			get { return m_rs; }
			set
			{
				SetRowset(value, true);
			}
		}

		public bool ShowDeletedLine { get { return m_bShowDeletedLine; } }
		public RowsetLine LineBeingEdited { get { return m_rowsetLineBeingEdited; } set { m_rowsetLineBeingEdited = value; } }

		/// <summary>
		/// Maps a list index to a rowset line number. While sorted, an index outside the sorted
		/// list refers to the pending line, or gives -1 if none exists. With no rowset, index 0
		/// refers to the empty line.
		/// </summary>
		public int LineFromIndex(int iIndex)
		{
			int iLine;
			if (m_rs != null)
			{
				if (m_listSortedLines == null)
					iLine = m_bShowDeletedLine ? iIndex : m_rs.LineFromUndelLine(iIndex);
				else
				{
					IntPtr bmk;
					if (iIndex < 0 || iIndex >= m_listSortedLines.Count)
						bmk = (m_rowsetLineAdded == null) ? IntPtr.Zero : m_rowsetLineAdded.Bookmark;
					else
						bmk = m_listSortedLines[iIndex].Bookmark;
					iLine = (bmk == IntPtr.Zero) ? -1 : m_rs.LineFromBookmark(bmk);
				}
			}
			else
			{
				iLine = (iIndex == 0) ? 0 : -1;
			}
			return iLine;
		}

		/// <summary>
		/// Maps a line number to a list index. The pending line is taken to be the last item, and a
		/// line not yet cached is cached by GetRowsetLineAt before its index is found.
		/// </summary>
		public int IndexFromLine(int iLine)
		{
			int iIndex;
			if (m_rs == null || m_rs.IsDetached || iLine == -1)
				iIndex = -1;
			else
			{
				IntPtr bmk = m_rs.LineBookmark(iLine);
				RowsetLine line;
				if (m_dictRowsetLine.TryGetValue(bmk, out line))
					iIndex = this.IndexOf(line);
				else if (m_rowsetLineAdded != null && m_rowsetLineAdded.Bookmark == bmk)
					iIndex = this.Count - 1;
				else
				{
					line = GetRowsetLineAt(bmk);
					iIndex = this.IndexOf(line);
				}
			}
			return iIndex;
		}

		/// <summary>
		/// Index in rowset order, ignoring any sort; with deleted lines hidden it counts only
		/// undeleted lines.
		/// </summary>
		protected int UnsortedIndexFromBookmark(IntPtr bmk)
		{
			int iLine;
			if (m_rs != null)
			{
				iLine = m_rs.LineFromBookmark(bmk);
				if (iLine != -1 && !m_bShowDeletedLine)
					iLine = m_rs.UndelLineFromLine(iLine);
			}
			else
			{
				iLine = (bmk == IntPtr.Zero) ? 0 : -1;
			}
			return iLine;
		}
		/// <summary>
		/// The pending line is located by its unsorted index, since it is not in the sorted list; a
		/// wrapper missing from the cache gives -1.
		/// </summary>
		public int IndexOf(object item)
		{
			int pos;
			RowsetLine line = item as RowsetLine;
			if (line != null)
			{
				if (m_rs == null)
				{
					pos = (line.Bookmark == IntPtr.Zero) ? 0 : -1;
				}
				else if (line == m_rowsetLineAdded)
				{
					pos = UnsortedIndexFromBookmark(line.Bookmark);
				}
				else if (m_listSortedLines != null)
				{
					pos = m_listSortedLines.IndexOf(line);
				}
				else if (m_dictRowsetLine.ContainsKey(line.Bookmark))
				{
					pos = UnsortedIndexFromBookmark(line.Bookmark);
				}
				else
				{
					pos = -1;
				}
			}
			else
			{
				pos = -1;
			}
			return pos;
		}

		#region IList Members

		public void Insert(int index, object item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// bRemove chooses RemoveLine over DeleteLine; the one-argument RemoveAt uses DeleteLine.
		/// </summary>
		public void RemoveAt(int index, bool bRemove)
		{
			if (!AllowRemove)
				throw new NotSupportedException();

			int iLine = LineFromIndex(index);
			if (iLine < 0)
				throw new ArgumentOutOfRangeException("index");

			// Move to the line to delete before removing it
			int iCurLine = m_rs.CurrentLine;
			if (iCurLine != iLine)
				m_rs.SelectLine(iLine, false, false);
			if (bRemove)
				m_rs.RemoveLine();
			else
				m_rs.DeleteLine();
		}
		public void RemoveAt(int index)
		{
			RemoveAt(index, false);
		}

		public void Remove(object item)
		{
			int pos = this.IndexOf(item);
			// Only wrappers this adaptor tracks are accepted; anything else gives -1 and is
			// rejected.
			if (pos == -1)
				throw new ArgumentException("item is an external object");
			this.RemoveAt(pos);
		}

		void System.Collections.IList.Remove(object item)
		{
			this.Remove(item);
		}

		public object this[int index]
		{
			get
			{
				RowsetLine line;

				// With no rowset or a detached rowset, every index returns the shared empty line,
				// matching a Count of 1.
				if (m_rs == null || m_rs.IsDetached)
					line = m_rowsetLineEmpty;
				else
				{
					if (index < 0)
						throw new ArgumentOutOfRangeException("index");
					IntPtr bmk;
					int iLine;

					// The pending line is matched first, because it is not in the sorted list or
					// the cache.
					int unsortedIndex = (m_rowsetLineAdded == null) ? -1 : UnsortedIndexFromBookmark(m_rowsetLineAdded.Bookmark);
					if (unsortedIndex == index)
					{
						// Woo, we are viewing a line we are adding.
						line = m_rowsetLineAdded;
					}
					else
					{
						if (m_listSortedLines != null)
						{
							if (index >= m_listSortedLines.Count)
								throw new ArgumentOutOfRangeException("index");
							line = m_listSortedLines[index];
						}
						else
						{
							iLine = LineFromIndex(index);
							if (iLine < 0)
								throw new ArgumentOutOfRangeException("index");
							bmk = m_rs.LineBookmark(iLine);
							line = GetRowsetLineAt(bmk);
						}
					}
				}
				return line;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Sets m_bNewLineBeingAdded around AddBlankLine so the resulting insert notification parks
		/// the new wrapper as pending; finally clears the flag even when the add throws. iLine
		/// receives the new line's index, counting only undeleted lines when they are hidden. A
		/// second AddNew before EndEdit or CancelEdit throws.
		/// </summary>
		private RowsetLine AddNew(out int iLine)
		{
			if (AllowNew && m_rs != null)
			{
				if (m_rowsetLineAdded != null)
					throw new ApplicationException("AddNew called while an uncommited new line exist");
				m_bNewLineBeingAdded = true;
				try
				{
					int nbLines = m_rs.AddBlankLine(true);
				}
				finally
				{
					m_bNewLineBeingAdded = false;
				}
				iLine = m_bShowDeletedLine ? m_rs.CurrentLine : m_rs.CurrentUndelLine;
			}
			else
				throw new NotSupportedException();
			return m_rowsetLineAdded;
		}

		public object AddNew()
		{
			int iLine;
			return AddNew(out iLine);
		}


		/// <summary>
		/// Only a null item is accepted; it adds a blank line and returns its index.
		/// </summary>
		int System.Collections.IList.Add(object item)
		{
			int res;
			if (item == null)
				this.AddNew(out res);
			else
				throw new NotSupportedException();
			return res;
		}
		public void Add(object item)
		{
			((System.Collections.IList)this).Add(item);
		}

		public void Clear()
		{
			if (!AllowRemove)
				throw new NotSupportedException();
			if (m_rs != null)
				m_rs.Empty();
		}

		public bool Contains(object item)
		{
			bool contains;

			RowsetLine line = item as RowsetLine;
			if (line != null && m_rs != null)
			{
				// Only cached lines count; the pending line is not in the cache.
				contains = m_dictRowsetLine.ContainsKey(line.Bookmark);
			}
			else
			{
				contains = false;
			}
			return contains;
		}

		/// <summary>
		/// Walks rowset line numbers in rowset order, skipping deleted lines when they are hidden.
		/// With no rowset it yields the empty line once. After the last line the position returns
		/// to -1, so Current throws.
		/// </summary>
		private class RowsetLineEnum : IEnumerator<RowsetLine>
		{
			private RowsetDataBindingAdaptor m_father;
			private int m_iCurrent;

			public RowsetLineEnum(RowsetDataBindingAdaptor father)
			{
				m_father = father;
				m_iCurrent = -1;
			}
			public RowsetLine Current
			{
				get
				{
					if (m_iCurrent == -1)
					{
						throw new ApplicationException("No current line");
					}
					else
					{
						Rowset rs = m_father.Rowset;
						RowsetLine line;
						if (rs == null)
						{
							line = m_father.m_rowsetLineEmpty;
						}
						else
						{
							// The wrapper is resolved through the cache each time Current is read,
							// so an enumerated line is the same object the indexer returns.
							line = m_father.GetRowsetLineAt(rs.LineBookmark(m_iCurrent));
						}
						return line;
					}
				}
			}

			public void Dispose()
			{
				m_father = null;
				m_iCurrent = -1;
			}

			#region IEnumerator Members

			Object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			public bool MoveNext()
			{
				bool ret;
				Rowset rs = m_father.Rowset;
				if (rs == null)
				{
					if (m_iCurrent == -1)
					{
						m_iCurrent = 0;
						ret = true;
					}
					else
					{
						m_iCurrent = -1;
						ret = false;
					}
				}
				else
				{
					bool bShowDeletedLine = m_father.ShowDeletedLine;
					int maxLine = rs.LineCount;
					m_iCurrent++;
					while (m_iCurrent < maxLine && !bShowDeletedLine && (rs.ThisLineState(m_iCurrent) == LineState.Deleted))
						m_iCurrent++;
					if (m_iCurrent < maxLine)
						ret = true;
					else
					{
						ret = false;
						m_iCurrent = -1;
					}
				}
				return ret;
			}

			public void Reset()
			{
				m_iCurrent = -1;
			}

			#endregion
		}
		/// <summary>
		/// Copy the contents of this bindings list to the given array.
		/// </summary>
		public void CopyTo(Array array, int arrayIndex)
		{
			System.Collections.Generic.IEnumerator<RowsetLine> iter;
			// Copies in sorted order when a sort is applied, otherwise in rowset order.
			if (m_listSortedLines == null)
				iter = new RowsetLineEnum(this);
			else
				iter = m_listSortedLines.GetEnumerator();
			while (iter.MoveNext())
			{
				array.SetValue(iter.Current, arrayIndex++);
			}
		}

		/// <summary>
		/// Get the number of lines in the data source
		/// </summary>
		public int Count {
			get {
				int count;
				if (m_rs == null || m_rs.IsDetached)
					count = 1;
				else
				{
					// The pending line is already in the rowset, so it is included in this count.
					count = m_bShowDeletedLine ? m_rs.LineCount : m_rs.UndelLineCount;
				}
				return count;
			}
		}

		public bool IsReadOnly {
			get {
				// Design mode keeps the list editable even when no edit right is granted.
				return !m_bDesignMode && !AllowNew && !AllowEdit && !AllowRemove;
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates in rowset order even when a sort is applied.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new RowsetLineEnum(this);
		}

		#endregion

		#region ITypedList Members

		/// <summary>
		/// Builds one string property per field definition on the first call and returns that same
		/// collection afterwards; without a definition the collection is empty.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			if (listAccessors != null)
				throw new NotSupportedException();
			if (m_propDescs == null)
			{
				// First time we are called to give a list of property descriptions for the objects bound by this one.
				PropertyDescriptor[] ary;
				if (m_rsDef == null)
				{
					ary = new PropertyDescriptor[0];
				}
				else
				{
					ary = new PropertyDescriptor[m_rsDef.FieldDefs.Count];
					int iCur=0;
					foreach (FieldDef fld in m_rsDef.FieldDefs)
					{
						ary[iCur++] = new FieldDefPropDesc(fld);
					}
				}
				m_propDescs = new PropertyDescriptorCollection(ary);
			}
			return m_propDescs;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return this.GetType().Name;
		}
		#endregion

		#region IBindingList Members

		public void AddIndex(PropertyDescriptor property)
		{
		}

		public bool AllowEdit
		{
			get 
			{ 
				// Design mode grants this right even without a rowset; otherwise a rowset must be
				// attached. The setter raises Reset only when the stored flag changes.
				return m_bDesignMode || (m_rs != null && m_bAllowEdit); 
			}
			set
			{
				if (m_bAllowEdit != value)
				{
					m_bAllowEdit = value;
					this.OnListChanged(ResetEventArgs);
				}
			}
		}

		public bool AllowNew
		{
			get
			{
				return m_bDesignMode || (m_rs != null && m_bAllowNew);
			}
			set
			{
				if (m_bAllowNew != value)
				{
					m_bAllowNew = value;
					this.OnListChanged(ResetEventArgs);
				}
			}
		}

		public bool AllowRemove
		{
			get
			{
				return m_bDesignMode || (m_rs != null && m_bAllowDelete);
			}
			set
			{
				if (m_bAllowDelete != value)
				{
					m_bAllowDelete = value;
					this.OnListChanged(ResetEventArgs);
				}
			}
		}

		/// <summary>
		/// Exposes one field as a string property of RowsetLine, so binding reads and writes go
		/// through the line's GetValue and SetValue.
		/// </summary>
		public class FieldDefPropDesc : PropertyDescriptor
		{
			private FieldDef m_fldDef;

			public FieldDefPropDesc(FieldDef fldDef) : base(fldDef.Name, new System.Attribute[]{})
			{
				m_fldDef = fldDef;
			}
			public FieldDef FieldDef { get { return m_fldDef; } }

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override Type ComponentType
			{
				get { return typeof(RowsetLine); }
			}

			public override Type PropertyType
			{
				get { return typeof(String); }
			}

			public override object GetValue(object component)
			{
				object v;
				RowsetLine line = component as RowsetLine;
				if (line == null)
					throw new NotSupportedException();
				v = line.GetValue(m_fldDef);
				return v;
			}

			public override bool IsReadOnly
			{
				get { return false; }
			}

			public override void ResetValue(object component)
			{
				// Resetting writes an empty string, although CanResetValue reports false.
				SetValue(component, "");
			}

			public override void SetValue(object component, object value)
			{
				RowsetLine rsLine = component as RowsetLine;
				if (rsLine != null)
				{
					// Null is written as an empty string, and other values through ToString;
					// components that are not RowsetLine are ignored.
					rsLine.SetValue(m_fldDef, (value??"").ToString());
				}
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}

		/// <summary>
		/// A descriptor that is not a FieldDefPropDesc, including null, clears the sort; the sorted
		/// list is rebuilt only when the field or direction differs from the current sort.
		/// </summary>
		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			FieldDefPropDesc fdpd = property as FieldDefPropDesc;
			if (fdpd == null)
			{
				m_listSortedLines = null;
				m_sortPropDesc = null;
			}
			else
			{
				if (m_sortPropDesc == null || fdpd.FieldDef != m_sortPropDesc.FieldDef || direction != m_eSortDirection)
				{
					m_sortPropDesc = fdpd;
					m_eSortDirection = direction;
					this.CreateSortList(m_sortPropDesc.FieldDef, direction);
				}
			}
		}

		public int Find(PropertyDescriptor property, object key)
		{
			throw new NotSupportedException();
		}

		public bool IsSorted
		{
			get { return (m_sortPropDesc != null); }
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
		}

		public void RemoveSort()
		{
			m_sortPropDesc = null;
			m_listSortedLines = null;
		}

		public ListSortDirection SortDirection
		{
			get { return m_eSortDirection; }
		}

		public PropertyDescriptor SortProperty
		{
			get { return m_sortPropDesc; }
		}

		public event ListChangedEventHandler ListChanged;

		public bool SupportsChangeNotification
		{
			get { return true; }
		}

		public bool SupportsSearching
		{
			get { return false; }
		}

		public bool SupportsSorting
		{
			// Sorting needs an attached rowset, since CreateSortList reads the field from it.
			get { return (m_rs != null); }
		}

		#endregion

		#region IList Members


		public bool IsFixedSize
		{
			// Without a rowset the list holds only the fixed empty line.
			get { return m_rs == null; }
		}

		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			// The rowset definition serves as the synchronization object.
			get { return m_rsDef; }
		}

		#endregion
	}
}
