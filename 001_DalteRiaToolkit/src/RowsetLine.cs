using System;
using System.ComponentModel;
using DalteRia;

namespace DalteRia.Toolkit
{
	/// <summary>
	/// One line of the rowset of a RowsetDataBindingAdaptor, as a bound control sees it. The line is
	/// found by its bookmark, so it stays the same line when lines before it come and go; values are
	/// read and written in their external form.
	/// </summary>
	public class RowsetLine : INotifyPropertyChanged, IEditableObject
	{
		protected RowsetDataBindingAdaptor m_adaptor;
		protected IntPtr m_bmk;
		protected int m_iChangingValueCount;

		public RowsetLine(RowsetDataBindingAdaptor adaptor, IntPtr bmk)
		{
			m_adaptor = adaptor;
			m_bmk = bmk;
			m_iChangingValueCount = 0;
		}

		public IntPtr Bookmark { get { return m_bmk; } }

		/// <summary>
		/// Above zero while SetValue writes into the rowset, so the adaptor does not refresh the line
		/// in the middle of the control's own edit.
		/// </summary>
		public int ChangingValueCount { get { return m_iChangingValueCount; } }

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

		/// <summary>
		/// The line in the rowset, or -1 for the empty line shown without a rowset, or a line gone.
		/// </summary>
		protected int LineIndex
		{
			get
			{
				Rowset rs = m_adaptor.Rowset;
				return (rs == null || rs.IsDetached) ? -1 : rs.LineFromBookmark(m_bmk);
			}
		}

		public void SelectThisLine()
		{
			int iLine = LineIndex;
			if (iLine != -1)
			{
				Rowset rs = m_adaptor.Rowset;
				if (rs.CurrentLine != iLine || rs.RowsetDef.ActiveRowset != rs)
					rs.SelectLine(iLine, false, false);
			}
		}

		public object GetValue(FieldDef fldDef)
		{
			int iLine = LineIndex;
			return (iLine == -1) ? "" : m_adaptor.Rowset.Fields[fldDef.Name].GetValue(iLine, true);
		}

		public void SetValue(FieldDef fldDef, string strValue)
		{
			if (LineIndex == -1)
				throw new InvalidOperationException("The line is not in the rowset");
			m_iChangingValueCount++;
			try
			{
				m_adaptor.LineBeingEdited = this;
				SelectThisLine();
				fldDef.ExtValue = strValue;
			}
			finally
			{
				m_iChangingValueCount--;
			}
			OnPropertyChanged(new PropertyChangedEventArgs(fldDef.Name));
		}

		#region IEditableObject Members

		public void BeginEdit()
		{
			m_adaptor.LineBeingEdited = this;
		}

		/// <summary>
		/// Ending the edit of a new line commits it to the adaptor's list.
		/// </summary>
		public void EndEdit()
		{
			m_adaptor.EndEdit();
			if (m_adaptor.LineBeingEdited == this)
				m_adaptor.LineBeingEdited = null;
		}

		/// <summary>
		/// Cancelling the edit of the new line not committed yet deletes it.
		/// </summary>
		public void CancelEdit()
		{
			if (m_adaptor.IsUncommitedNewLine && m_adaptor.IndexOf(this) != -1 && m_adaptor.IndexOf(this) == m_adaptor.Count - 1)
				m_adaptor.CancelEdit();
			if (m_adaptor.LineBeingEdited == this)
				m_adaptor.LineBeingEdited = null;
		}

		#endregion
	}
}
